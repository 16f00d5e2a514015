/*
 * Defines items and their effects as XML data. An item carries display text, images, rarity,
 * category, target, cost, level range, stack size and a list of effects. Each effect subclass
 * passes its own EItemEffect kind to the base constructor, and ItemEffect is ignored by the
 * serializer, so the kind comes from the concrete class and never from XML. The item helpers
 * search Effects to find an effect by type or to test for single-effect unlock and XP items.
 */
using GameStaticData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace GameStaticData
{
    /// <summary>
    /// A reference typed to MDItem; it adds no members.
    /// </summary>
    [XmlType("ItemReference")]
    public class MDItemReference : MDReference<MDItem>
    {
    }

    [XmlType("Item")]
    public class MDItem : MDIntCollectionItem
    {
        [Localize, DefaultValue("")]
        public String DisplayName = String.Empty;

        [Localize, DefaultValue("")]
        public String Description = String.Empty;

        [ExternalFileReference]
        public String Texture = String.Empty;

        [DefaultValue("")]
        public String Icon = String.Empty;

        [DefaultValue(EItemRarity.Common)]
        public EItemRarity Rarity = EItemRarity.Common;

        [DefaultValue(EItemCategory.Combat)]
        public EItemCategory Category = EItemCategory.Combat;

        [DefaultValue(EItemTarget.Base)]
        public EItemTarget Target = EItemTarget.Base;

        [DefaultValue(1)]
        public Int32 Cost = 1; //costs in vault Diamonds

        /// <summary>
        /// LevelMin and LevelMax start at 1 and 30, both in code and as serializer defaults.
        /// </summary>
        [DefaultValue(1)]
        public Int32 LevelMin = 1;

        [DefaultValue(30)]
        public Int32 LevelMax = 30;

        [DefaultValue(0)]
        public Int32 UIOrder = 0;

        [DefaultValue(99)]
        public Int32 MaxStackSize = 99;

        /// <summary>
        /// Effects starts empty, so for an item without effects the helpers below see a count of 0
        /// rather than null.
        /// </summary>
        public List<MDItemEffectBase> Effects = new List<MDItemEffectBase>();

        /// <summary>
        /// Returns the first effect that is a T, including subclasses of T; later matches are
        /// ignored, and _effect is null when none is found.
        /// </summary>
        public Boolean TryGetItemEffect<T>(out T _effect) where T : MDItemEffectBase
        {
            foreach (MDItemEffectBase itemEffect in Effects)
            {
                if (itemEffect is T)
                {
                    _effect = (T)itemEffect;
                    return true;
                }
            }

            _effect = default(T);
            return false;
        }

        public Boolean IsUnlockBuilding(Int32 _mdId)
        {
            // True only for an item with exactly one effect, of the unlock-building kind, naming
            // _mdId; an item that also carries other effects returns false.
            return Effects.Count == 1
                && Effects[0].ItemEffect == EItemEffect.UnlockBuilding
                && (Effects[0] as MDItemEffectUnlockBuilding).IdMDBuilding == _mdId;
        }

        /// <summary>
        /// Uses the same single-effect test as the building check, here for unit unlocks and,
        /// below, for tactical weapon unlocks.
        /// </summary>
        public Boolean IsUnlockUnitOffense(Int32 _mdId)
        {
            return Effects.Count == 1
                && Effects[0].ItemEffect == EItemEffect.UnlockUnitOffense
                && (Effects[0] as MDItemEffectUnlockUnitOffense).IdMDUnit == _mdId;
        }

        public Boolean IsUnlockTacticalWeapon(Int32 _mdId)
        {
            return Effects.Count == 1
                && Effects[0].ItemEffect == EItemEffect.UnlockTacticalWeapon
                && (Effects[0] as MDItemEffectUnlockTacticalWeapon).IdMDTacticalWeapon == _mdId;
        }

        public Boolean IsXP(out Int32 _amount)
        {
            // _amount is reset to 0 first, so it reads 0 whenever the method returns false.
            _amount = 0;
            if (Effects.Count == 1 && Effects[0].ItemEffect == EItemEffect.GrantXP)
            {
                _amount = (Effects[0] as MDItemEffectGrantXP).Amount;
                return true;
            }

            return false;
        }

        public Boolean IsCategoryAutoConsume
        {
            get { return Category == EItemCategory.AutoConsume; }
        }

        public Boolean IsCategoryCombat
        {
            get { return Category == EItemCategory.Combat; }
        }

        public Boolean IsTargetBaseGround
        {
            get { return Target == EItemTarget.BaseGround; }
        }
    }

    public class MDItemEffectBase
    {
        /// <summary>
        /// Not serialized; it is set by the constructor below, which each subclass calls with its
        /// fixed kind.
        /// </summary>
        [XmlIgnore] public EItemEffect ItemEffect;

        protected MDItemEffectBase(EItemEffect _eItemEffect)
        {
            ItemEffect = _eItemEffect;
        }
    }

    public class MDItemEffectCombatTacticalWeaponPlayout : MDItemEffectBase
    {
        [DefaultValue(ETacticalWeapon.None)]
        public ETacticalWeapon TacticalWeapon;

        public MDItemEffectCombatTacticalWeaponPlayout() : base(EItemEffect.CombatTacticalWeaponPlayout) { }
    }

    public class MDItemEffectCombatUnitPlacement : MDItemEffectBase
    {
        [DefaultValue(EUnitType.None)]
        public EUnitType UnitType;

        public MDItemEffectCombatUnitPlacement() : base(EItemEffect.CombatUnitPlacement) { }
    }

    public class MDItemEffectGrantTacticalWeaponPoints : MDItemEffectBase
    {
        [DefaultValue(0)]
        public Int32 Amount;

        public MDItemEffectGrantTacticalWeaponPoints() : base(EItemEffect.GrantTacticalWeaponPoints) { }
    }

    public class MDItemEffectGrantCommandPoints : MDItemEffectBase
    {
        [DefaultValue(0)]
        public Int32 Amount;

        public MDItemEffectGrantCommandPoints() : base(EItemEffect.GrantCommandPoints) { }
    }

    public class MDItemEffectGrantXP : MDItemEffectBase
    {
        [DefaultValue(0)]
        public Int32 Amount;

        public MDItemEffectGrantXP() : base(EItemEffect.GrantXP) { }
    }

    public class MDItemEffectSetFTUEProgress : MDItemEffectBase
    {
        [DefaultValue(EFTUEProgress.GameStart)]
        public EFTUEProgress Progress;

        public MDItemEffectSetFTUEProgress() : base(EItemEffect.SetFTUEProgress) { }
    }

    public class MDItemEffectSpawnItemCamp : MDItemEffectBase
    {
        [DefaultValue(0)] public Int32 SpawnChanceUncommonOnce;
        [DefaultValue(0)] public Int32 SpawnChanceUncommon;
        [DefaultValue(0)] public Int32 SpawnChanceRareOnce;
        [DefaultValue(0)] public Int32 SpawnChanceRare;
        [DefaultValue(0)] public Int32 SpawnChanceEpicOnce;
        [DefaultValue(0)] public Int32 SpawnChanceEpic;

        /// <summary>
        /// Amount starts at 1 and is left out of the XML only when it is 1.
        /// </summary>
        [DefaultValue(1)]
        public Int32 Amount = 1;

        public MDItemEffectSpawnItemCamp() : base(EItemEffect.SpawnItemCamp) { }
    }

    public class MDItemEffectUnlockBuilding : MDItemEffectBase
    {
        /// <summary>
        /// The initializer is 1 while the serializer default is 0. An absent element loads as 1, a
        /// value of 1 is always written, and only 0 is left out.
        /// </summary>
        [DefaultValue(0)]
        public Int32 Level = 1;

        [DefaultValue(0)]
        public Int32 IdMDBuilding;

        public MDItemEffectUnlockBuilding() : base(EItemEffect.UnlockBuilding) { }
    }

    public class MDItemEffectUnlockTacticalWeapon : MDItemEffectBase
    {
        /// <summary>
        /// Same 1 versus 0 split as in MDItemEffectUnlockBuilding, here and in
        /// MDItemEffectUnlockUnitOffense.
        /// </summary>
        [DefaultValue(0)]
        public Int32 Level = 1;

        [DefaultValue(0)]
        public Int32 IdMDTacticalWeapon;

        public MDItemEffectUnlockTacticalWeapon() : base(EItemEffect.UnlockTacticalWeapon) { }
    }

    public class MDItemEffectUnlockUnitOffense : MDItemEffectBase
    {
        [DefaultValue(0)]
        public Int32 Level = 1;

        [DefaultValue(0)]
        public Int32 IdMDUnit;

        public MDItemEffectUnlockUnitOffense() : base(EItemEffect.UnlockUnitOffense) { }
    }
}
