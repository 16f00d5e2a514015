/*
 * Defines the achievement condition kinds loaded from XML, one class per kind. Each constructor
 * passes its own EAchievementConditionType to the base. Each GetMaxProgress reports the target
 * that progress is measured against: the configured Amount for counting conditions, or 1 for
 * tutorial conditions that are either met or not. Counting conditions pair Amount with a
 * ComparisonType whose initializer and DefaultValue are both GreaterOrEqual. An omitted comparison
 * therefore loads as GreaterOrEqual and is left out again when written.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace GameStaticData
{
	/// <summary>
	/// Counts what the player holds of the item given by IdMDItem; GetMaxProgress widens the int
	/// Amount to long, so an Amount of 50 reports 50.
	/// </summary>
	[XmlType("PlayerHasItem")]
	public class MDAchievementConditionPlayerHasItem : MDAchievementCondition
	{
		public override long GetMaxProgress()
		{
			return Amount;
		}

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;
		public int Amount;
		public int IdMDItem;

		/// <summary>
		/// XmlSerializer needs this public parameterless constructor to create the object before
		/// filling its fields from the XML.
		/// </summary>
		public MDAchievementConditionPlayerHasItem()
			: base(EAchievementConditionType.PlayerHasItem)
		{
		}
	}

	/// <summary>
	/// The XML element is named BossBasesDestroyed, not after the class or its condition type, so
	/// data files must use that name.
	/// </summary>
	[XmlType("BossBasesDestroyed")]
	public class MDAchievementConditionBossCampsDestroyed : MDAchievementCondition
	{
		public override long GetMaxProgress()
		{
			return Amount;
		}

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;
		public int Amount;

		public MDAchievementConditionBossCampsDestroyed()
			: base(EAchievementConditionType.BossCampsDestroyed)
		{
		}
	}

	/// <summary>
	/// Same Amount-and-comparison shape as the boss camp condition, under its own element name and
	/// condition type.
	/// </summary>
	[XmlType("ItemCampsDestroyed")]
	public class MDAchievementConditionItemCampsDestroyed : MDAchievementCondition
	{
        
        public override long GetMaxProgress()
		{
			return Amount;
		}

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;
		public int Amount;

		public MDAchievementConditionItemCampsDestroyed()
			: base(EAchievementConditionType.ItemCampsDestroyed)
		{
		}
	}

	/// <summary>
	/// Amount is both the comparison target and the maximum progress reported.
	/// </summary>
	[XmlType("FuelRodPlundered")]
	public class MDAchievementConditionFuelRodPlundered : MDAchievementCondition
	{
        
        public override long GetMaxProgress()
		{
			return Amount;
		}

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;
		public int Amount;

		public MDAchievementConditionFuelRodPlundered()
			: base(EAchievementConditionType.FuelRodPlundered)
		{
		}
	}

	[XmlType("ExtractPower")]
	public class MDAchievementConditionExtractPower : MDAchievementCondition
	{
        
        public override long GetMaxProgress()
		{
			return Amount;
		}

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;
		public int Amount;

		public MDAchievementConditionExtractPower()
			: base(EAchievementConditionType.ExtractPower)
		{
		}
	}

    [XmlType("MoveFields")]
    public class MDAchievementConditionMoveFields : MDAchievementCondition
    {
        public override long GetMaxProgress()
        {
            return Amount;
        }

        [DefaultValue(ENumericComparisonType.GreaterOrEqual)]
        public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;
        public int Amount;

        public MDAchievementConditionMoveFields()
            : base(EAchievementConditionType.MoveFields)
        {
        }
    }
	
	/// <summary>
	/// Tutorial check with no settings of its own; its target is fixed at 1.
	/// </summary>
	[XmlType("TutorialFuelRodInUse")]
	public class MDAchievementConditionTutorialFuelRodInUse : MDAchievementCondition
	{
		public override long GetMaxProgress()
		{
			return 1;
		}

		public MDAchievementConditionTutorialFuelRodInUse()
			: base(EAchievementConditionType.TutorialFuelRodInUse)
		{
		}
	}

	/// <summary>
	/// ResourceType has neither initializer nor DefaultValue, so an omitted element leaves it at
	/// the enum's zero value.
	/// </summary>
	[XmlType("ResourceStored")]
	public class MDAchievementConditionResourceStored : MDAchievementCondition
	{
		public override long GetMaxProgress()
		{
			return Amount;
		}

		public EResourceType ResourceType;
		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;
		public int Amount;

		public MDAchievementConditionResourceStored()
			: base(EAchievementConditionType.ResourceStored)
		{
		}
	}

	/// <summary>
	/// The element name SupportSent differs from the class name. Amount starts at 1 and its
	/// DefaultValue matches, so a missing Amount loads as 1 and an Amount of 1 is not written back.
	/// </summary>
	[XmlType("SupportSent")]
	public class MDAchievementConditionSentSupportPoints : MDAchievementCondition
	{
		public override long GetMaxProgress()
		{
			return Amount;
		}

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;
		[DefaultValue(1)]
		public int Amount = 1;

		public MDAchievementConditionSentSupportPoints()
			: base(EAchievementConditionType.SentSupportPoints)
		{
		}
	}

	/// <summary>
	/// Met-or-not tutorial check with a fixed target of 1.
	/// </summary>
	[XmlType("TutorialHaveSelfSupport")]
	public class MDAchievementConditionTutorialHaveSelfSupport : MDAchievementCondition
	{
		public override long GetMaxProgress()
		{
			return 1;
		}

		public MDAchievementConditionTutorialHaveSelfSupport()
			: base(EAchievementConditionType.TutorialHaveSelfSupport)
		{
		}
	}

	/// <summary>
	/// MdBuildingId is a long that is 0 both in code and in its DefaultValue, so an omitted id
	/// loads as 0.
	/// </summary>
	[XmlType("TutorialBuildingUpgradeAvailable")]
	public class MDAchievementConditionTutorialBuildingUpgradeAvailable : MDAchievementCondition
	{
		public override long GetMaxProgress()
		{
			return 1;
		}

		[DefaultValue(0)]
		public long MdBuildingId = 0;

		public MDAchievementConditionTutorialBuildingUpgradeAvailable()
			: base(EAchievementConditionType.TutorialBuildingUpgradeAvailable)
		{
		}
	}

	/// <summary>
	/// UpgradeType has no default and loads as the enum's zero value when missing.
	/// AdditionalResource and AdditionalResourceAmount fall back to None and 0, and they are not
	/// written while they hold those values.
	/// </summary>
	[XmlType("TutorialResearchUpgradeAvailable")]
	public class MDAchievementConditionTutorialResearchUpgradeAvailable : MDAchievementCondition
	{
		public override long GetMaxProgress()
		{
			return 1;
		}

		public EUpgradeType UpgradeType;
		[DefaultValue(EResourceType.None)]
		public EResourceType AdditionalResource = EResourceType.None;
		[DefaultValue(0)]
		public long AdditionalResourceAmount = 0;

		public MDAchievementConditionTutorialResearchUpgradeAvailable()
			: base(EAchievementConditionType.TutorialResearchUpgradeAvailable)
		{
		}
	}

	/// <summary>
	/// Both flags default to false and are skipped on write while false; the target stays fixed at
	/// 1 whatever they hold.
	/// </summary>
	[XmlType("TutorialFullResource")]
	public class MDAchievementConditionTutorialFullResource : MDAchievementCondition
	{
		public override long GetMaxProgress()
		{
			return 1;
		}

		[DefaultValue(false)]
		public bool IsInProduction = false;
		public EResourceType ResourceType;
		[DefaultValue(false)]
		public bool IsNegated = false;

		public MDAchievementConditionTutorialFullResource()
			: base(EAchievementConditionType.TutorialFullResource)
		{
		}
	}

	/// <summary>
	/// The three counter-attack conditions share this layout and differ only in element name and
	/// condition type.
	/// </summary>
	[XmlType("CounterAttackAmount")]
	public class MDAchievementConditionCounterAttackAmount : MDAchievementCondition
	{
		public override long GetMaxProgress()
		{
			return Amount;
		}

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;
		public int Amount;

		public MDAchievementConditionCounterAttackAmount()
			: base(EAchievementConditionType.CounterAttackAmount)
		{
		}
	}

	[XmlType("CounterAttackDefendedAmount")]
	public class MDAchievementConditionCounterAttackDefendedAmount : MDAchievementCondition
	{
		public override long GetMaxProgress()
		{
			return Amount;
		}

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;
		public int Amount;

		public MDAchievementConditionCounterAttackDefendedAmount()
			: base(EAchievementConditionType.CounterAttackDefendedAmount)
		{
		}
	}

	[XmlType("CounterAttackGhostedAmount")]
	public class MDAchievementConditionCounterAttackGhostedAmount : MDAchievementCondition
	{
		public override long GetMaxProgress()
		{
			return Amount;
		}

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;
		public int Amount;

		public MDAchievementConditionCounterAttackGhostedAmount()
			: base(EAchievementConditionType.CounterAttackGhostedAmount)
		{
		}
	}

	/// <summary>
	/// Carries two comparisons: ComparisonType pairs with Amount, and LevelComparisonType pairs
	/// with Level, which starts at 1. Only Amount feeds GetMaxProgress, so with Amount 3 and Level
	/// 5 the target is 3.
	/// </summary>
	[XmlType("TutorialDefenseAmount")]
	public class MDAchievementConditionTutorialDefenseAmount : MDAchievementCondition
	{
		public override long GetMaxProgress()
		{
			return Amount;
		}

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;
		public int Amount;

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType LevelComparisonType = ENumericComparisonType.GreaterOrEqual;
		[DefaultValue(1)]
		public int Level = 1;

		public MDAchievementConditionTutorialDefenseAmount()
			: base(EAchievementConditionType.TutorialDefenseAmount)
		{
		}
	}

	/// <summary>
	/// Met-or-not tutorial check with a fixed target of 1 and no settings.
	/// </summary>
	[XmlType("TutorialBaseOnOwnTerritory")]
	public class MDAchievementConditionTutorialBaseOnOwnTerritory : MDAchievementCondition
	{
		public override long GetMaxProgress()
		{
			return 1;
		}

		public MDAchievementConditionTutorialBaseOnOwnTerritory()
			: base(EAchievementConditionType.TutorialBaseOnOwnTerritory)
		{
		}
	}
}
