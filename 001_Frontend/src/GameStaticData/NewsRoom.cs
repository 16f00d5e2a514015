using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace GameStaticData
{
    [XmlType("NewsClipText")]
    public class MDNewsClipText : MDIntCollectionItem
    {
        [LocalizeServerOnly]
        public string Text;
    }

    [XmlType("NewsClipTeaserImageTexture")]
    public class NewsClipTeaserImageTexture : MDIntCollectionItem
    {
        [ExternalFileReference]
        public string Texture = null;
        
        /// <summary>
        /// If true, will show level9 map markers on the world map (and "Talk about it")!
        /// These are marker for "Nuclear Contamination", "Meteorite Craters", "Huge Resource Patch"
        /// </summary>
        [DefaultValue(false)]
        public bool ShowMapMarker;
    };

    [XmlType("NewsClip")]
    public class MDNewsClip : MDIntCollectionItem
    {
        public double OffsetHours;
        public ENewsroom NewsRoom;
        public ENewsAnchor NewsAnchor;
        
        [LocalizeServerOnly]
        public String HeadlineText;
        
        [Localize]
        public string PushNotificationText;

        public MDNewsClipVisuals Visuals;
        public MDCollection<MDNewsClipText> NewsClipTexts = new MDCollection<MDNewsClipText>();
    }

    [XmlType("StoryEvent")]
    public class MDStoryEvent : MDIntCollectionItem
    {
        public byte Priority;
        /// <summary>
        /// The story timing fields are in days, while the news clips' offset is in hours.
        /// </summary>
        public double OffsetDays;

        public double RandomDelayDaysMin;
        public double RandomDelayDaysMax;
        public double DurationDays;

        [DefaultValue(false)]
        public bool IsPreStarted;                   // Starting the clips before after story event has started but with negative time values in the clips. Be sure to place events without requirements now and then. Most are at -1! Otherwise, you would knock out all players from NewsItemOno achievement.

        [DefaultValue(false)]
        public bool IsPlayerStory;                  // This is a special story, made for enableing special items in the shop for players only.

        [LocalizeServerOnly]
        public String EventName;

        [LocalizeServerOnly]
        public String EventStartedNotification;     // push notification!

        [LocalizeServerOnly]
        public String EventEndedNotification;       // push notification!

        /// <summary>
        /// Holds MDStoryModifier subclasses; ModifierType is set only by each subclass constructor
        /// and is never read from XML.
        /// </summary>
        public List<MDStoryModifier> Modifiers;

        public MDCollection<MDNewsClip> NewsClips = new MDCollection<MDNewsClip>();
    }

    public class MDNewsClipVisuals
    {
        public MDCollection<NewsClipTeaserImageTexture> NewsClipTeaserImageTextures = new MDCollection<NewsClipTeaserImageTexture>();
    }

    public class MDStoryModifier
    {
        [XmlIgnore]
        public EStoryModifierType ModifierType = EStoryModifierType.None;

        /// <summary>
        /// Protected, so only subclasses can set the type; the parameterless subclass constructors
        /// are what XmlSerializer calls.
        /// </summary>
        protected MDStoryModifier(EStoryModifierType _eModifierType)
        {
            ModifierType = _eModifierType;
        }

        [XmlIgnore]
        public bool IsTacticalWeaponBuff { get {return ModifierType == EStoryModifierType.TacticalWeaponBuff;} }
        [XmlIgnore]
        public bool IsUnitBuff { get { return ModifierType == EStoryModifierType.UnitBuff; } }
    };

    public class MDStoryUnitModifier : MDStoryModifier
    {
        /// <summary>
        /// The type of unit that is affected by the modifier
        /// </summary>
        public EUnitType UnitType;

        /// <summary>
        /// This value is applied to projectiles of the UnitType
        /// </summary>
        public int BonusProjectileDamagePercent;

        public MDStoryUnitModifier()
            : base(EStoryModifierType.UnitBuff)
        {
        }
    };

    public class MDStoryTacticalWeaponModifier : MDStoryModifier
    {
        /// <summary>
        /// The type of tactical weapon that is affected by the modifier
        /// </summary>
        public ETacticalWeapon TacticalWeapon;

        /// <summary>
        /// Bonus in percent [0-100]
        /// </summary>
        [DefaultValue(0)]
        public int BonusDamagePercent;

        /// <summary>
        /// Bonus for the amount of ticks the weapon has an effect
        /// </summary>
        [DefaultValue(0)]
        public int BonusDurationSteps;        

        /// <summary>
        /// Reduction of the activation cost in energy
        /// </summary>
        [DefaultValue(0)]
        public int BonusActivationCost;

        public MDStoryTacticalWeaponModifier()
            : base(EStoryModifierType.TacticalWeaponBuff)
        {
        }
    };

}
