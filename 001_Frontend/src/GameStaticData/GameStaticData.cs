/*
 * Static game data classes describe assets and achievement conditions. Asset references key mesh
 * info first by asset type and then by mesh state, and carry locators, picking boxes, weapon data
 * and effects. MDAssetReferenceBase keeps static suffix tables for asset types and mesh states,
 * which version-change hooks drop and rebuild. It also registers each new reference with the
 * current load context. The DataContract classes mirror a separate asset-info format whose member
 * names come from DataMember attributes. The achievement condition classes each fix a condition
 * type and report a maximum progress value taken from their target field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using GameStaticData.Util;
namespace GameStaticData
{
	/// <summary>
	/// Shared base for all asset references. It holds file, rotation, effect, locator, picking-box,
	/// scale and shadow-decal settings, plus the static suffix tables.
	/// </summary>
	public abstract class MDAssetReferenceBase
	{
		/// <summary>
		/// Suffix appended to a file name per asset side; None (the central asset) maps to an empty
		/// suffix so the plain name is used.
		/// </summary>
		protected static Dictionary<EAssetType, string> m_AssetTypeNames;

		/// <summary>
		/// Maps mesh states to file-name suffixes. Its single entry, Default, maps to an empty
		/// suffix.
		/// </summary>
		protected static Dictionary<EMeshState, string> m_MeshStateNames;

		[NonSerialized]
		[ExternalFileReference]
		[ConsistencyCheckAsset]
		public string FileName = "";

		[NonSerialized]
		[global::System.ComponentModel.DefaultValue(false)]
		public bool IsAnimated;

		[NonSerialized]
		[DefaultValue(true)]
		public bool CanRotate360 = true;

		/// <summary>
		/// XmlSerializer neither reads nor writes the XmlIgnore fields, so EffectSet through
		/// ShadowDecals never come from the XML text itself.
		/// </summary>
		[global::System.Xml.Serialization.XmlIgnore]
		[ExternalFileReference]
		public string EffectSet;

		[global::System.Xml.Serialization.XmlIgnore]
		public List<MDLocalLocator> LocalLocators;

		[global::System.Xml.Serialization.XmlIgnore]
		public List<MDPickingBox> PickingBoxSet = new List<MDPickingBox>();

		[global::System.Xml.Serialization.XmlIgnore]
		public MDVector3 Scale;

		[global::System.Xml.Serialization.XmlIgnore]
		public MDAssetShadowDecals ShadowDecals = new MDAssetShadowDecals();

		/// <summary>
		/// Fills the same tables as InitNameTables before the type is first used. Any suffix added
		/// here must also be added there, and the reverse.
		/// </summary>
		static MDAssetReferenceBase()
		{
			MDAssetReferenceBase.m_AssetTypeNames = new Dictionary<EAssetType, string>
			{
				{
					EAssetType.None,
					""
				},
				{
					EAssetType.Player1,
					"_p1"
				},
				{
					EAssetType.Player2,
					"_p2"
				},
				{
					EAssetType.Alliance1,
					"_a1"
				},
				{
					EAssetType.Alliance2,
					"_a2"
				},
				{
					EAssetType.NPC,
					"_npc"
				},
				{
					EAssetType.NAP,
					"_nap"
				},
				{
					EAssetType.EnemyAlliance,
					"_ea"
				},
				{
					EAssetType.AlliedAlliance,
					"_aa"
				}
			};
			MDAssetReferenceBase.m_MeshStateNames = new Dictionary<EMeshState, string>
			{
				{
					EMeshState.Default,
					""
				}
			};
		}

		/// <summary>
		/// After this call both tables are null until InitNameTables runs again, so any suffix
		/// lookup in between finds no table.
		/// </summary>
		public static void ClearNameTables()
		{
			MDAssetReferenceBase.m_MeshStateNames = null;
			MDAssetReferenceBase.m_AssetTypeNames = null;
		}

		/// <summary>
		/// Builds new dictionaries rather than refilling the old ones, so a reference to the old
		/// tables held elsewhere keeps the old content.
		/// </summary>
		public static void InitNameTables()
		{
			MDAssetReferenceBase.m_AssetTypeNames = new Dictionary<EAssetType, string>
			{
				{
					EAssetType.None,
					""
				},
				{
					EAssetType.Player1,
					"_p1"
				},
				{
					EAssetType.Player2,
					"_p2"
				},
				{
					EAssetType.Alliance1,
					"_a1"
				},
				{
					EAssetType.Alliance2,
					"_a2"
				},
				{
					EAssetType.NPC,
					"_npc"
				},
				{
					EAssetType.NAP,
					"_nap"
				},
				{
					EAssetType.EnemyAlliance,
					"_ea"
				},
				{
					EAssetType.AlliedAlliance,
					"_aa"
				}
			};
			MDAssetReferenceBase.m_MeshStateNames = new Dictionary<EMeshState, string>
			{
				{
					EMeshState.Default,
					""
				}
			};
		}

		/// <summary>
		/// Bumps the shared reset counter. The attributes keep the JIT from inlining or optimising
		/// this method.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		public static void IncrementResetCounter()
		{
			Frontend.VersionManager.ResetCounter++;
		}

		/// <summary>
		/// The version-change hooks pair up: Reset drops both tables, and Restart or Init rebuilds
		/// them. A Reset followed by a Restart leaves them as they were at startup.
		/// </summary>
		internal static void VersionChangeReset()
		{
			ClearNameTables();
		}

		internal static void VersionChangeRestart()
		{
			InitNameTables();
		}

		internal static void VersionChangeInit()
		{
			InitNameTables();
		}

		/// <summary>
		/// Every new reference, including those of subclasses, registers itself with the current
		/// LoadContext when that context resolves asset references. Without a load context, nothing
		/// is registered.
		/// </summary>
		public MDAssetReferenceBase()
		{
			if (LoadContext.Current != null && LoadContext.Current.ResolveAssetReferences)
			{
				LoadContext.Current.AddAssetReference(this);
			}
		}
	}
	/// <summary>
	/// Shadow decal texture names for the four facing directions; any of them may be null.
	/// </summary>
	public class MDAssetShadowDecals
	{
		public string Up;

		public string Down;

		public string Left;

		public string Right;
	}
	public class MDAssetReference : MDAssetReferenceBase
	{
		[global::System.Xml.Serialization.XmlIgnore]
		public MDCollection<EAssetType, MDAssetTypeInfo> Types = new MDCollection<EAssetType, MDAssetTypeInfo>();

		/// <summary>
		/// Every hitpoint ratio gives Default, so the argument has no effect on the result.
		/// </summary>
		public static EMeshState GetMeshState(double _iHitpointsRatio)
		{
			return EMeshState.Default;
		}

		/// <summary>
		/// Two-step lookup: first the asset type, then the mesh state inside it. Take Types holding
		/// Player1 with only Default. Then (Player1, Default) returns true, while (Player2,
		/// Default) returns false and leaves _info null.
		/// </summary>
		public bool TryGetMeshByAssetType(EAssetType _type, EMeshState _state, out MDMeshInfo _info)
		{
			_info = null;
			MDAssetTypeInfo byKey = this.Types.GetByKey(_type);
			if (byKey != null)
			{
				_info = byKey.MeshStates.GetByKey(_state);
			}
			return _info != null;
		}
	}
	/// <summary>
	/// Base for keyed collection entries. Id is the key, written as an XML attribute. Its type
	/// varies: EAssetType, EMeshState or string, depending on the collection.
	/// </summary>
	public class MDCollectionItem<T>
	{
		[global::System.Xml.Serialization.XmlAttribute]
		public T Id;

		/// <summary>
		/// The Id as text, e.g. the enum name.
		/// </summary>
		public string IdString
		{
			get { return Id.ToString(); }
		}
	}
	public class MDAssetTypeInfo : MDCollectionItem<EAssetType>
	{
		public MDCollection<EMeshState, MDMeshInfo> MeshStates = new MDCollection<EMeshState, MDMeshInfo>();
	}
	/// <summary>
	/// In the DataContract classes, the names in the data come from DataMember Name, not from the
	/// field names. Renaming a field keeps reading intact, but changing a Name does not. For
	/// example, lower-case "source" fills Source.
	/// </summary>
	[DataContract]
	public class MDAssetMeshInfo
	{
		[DataMember(Name = "source")]
		public string Source;

		[DataMember(Name = "locators")]
		public List<string> Locators;

		[DataMember(Name = "upgrades")]
		public List<string> Upgrades;
	}
	[DataContract]
	public class MDAssetEffectState
	{
		[DataMember(Name = "Effects")]
		public object[] Effects;
	}
	[DataContract]
	public class MDAssetLocatorSet
	{
		/// <summary>
		/// Version is read as stored; nothing in this file checks it.
		/// </summary>
		[DataMember(Name = "Version")]
		public int Version;

		[DataMember(Name = "Locators")]
		public List<MDAssetLocalLocator> Locators;
	}
	[DataContract]
	public class MDAssetLocalLocator
	{
		/// <summary>
		/// Position and Orientation are kept as text in this class, not as vectors.
		/// </summary>
		[DataMember(Name = "Position")]
		public string Position;

		[DataMember(Name = "Orientation")]
		public string Orientation;

		[DataMember(Name = "Name")]
		public string Name;
	}
	/// <summary>
	/// Top-level asset info. "scale" is lower case while the other names are capitalised, and each
	/// must match the data exactly.
	/// </summary>
	[DataContract]
	public class MDAssetInfo
	{
		[DataMember(Name = "EffectSet")]
		public MDAssetEffectState EffectSet;

		[DataMember(Name = "scale")]
		public string Scale;

		[DataMember(Name = "LocatorSet")]
		public MDAssetLocatorSet LocatorSet;

		[DataMember(Name = "PickingBoxes")]
		public MDAssetInfoPickingBoxSet PickingBoxSet;
	}
	[DataContract]
	public class MDAssetInfoPickingBoxSet
	{
		[DataMember(Name = "Version")]
		public int Version;

		[DataMember(Name = "PickingBoxes")]
		public MDAssetInfoPickingBox[] PickingBoxes;
	}
	[DataContract]
	public class MDAssetInfoPickingBox
	{
		[DataMember(Name = "Position")]
		public string Position;

		[DataMember(Name = "Orientation")]
		public string Orientation;

		[DataMember(Name = "Size")]
		public string Size;
	}
	/// <summary>
	/// Pairs a level number with the asset used in the world and the asset used in the UI.
	/// </summary>
	[XmlType("LevelAssetReference")]
	public class MDLevelAssetReference
	{
		public int Level;

		public MDAssetReference Asset;

		public MDAssetReference AssetUI;
	}
	/// <summary>
	/// Typed picking box with vector and quaternion fields, unlike MDAssetInfoPickingBox, which
	/// holds the same three values as text.
	/// </summary>
	public class MDPickingBox
	{
		public MDVector3 Position;

		public MDQuaternion Orientation;

		public MDVector3 Size;
	}
	/// <summary>
	/// Combat variant of an asset reference: the same type and state lookup, plus weapon data.
	/// </summary>
	public class MDAssetReferenceCombat : MDAssetReferenceBase
	{
		/// <summary>
		/// With a null default, XmlSerializer leaves out the Weapon element whenever Weapon is
		/// null.
		/// </summary>
		[DefaultValue((string)null)]
		public MDAssetWeapon Weapon;

		[global::System.Xml.Serialization.XmlIgnore]
		public MDCollection<EAssetType, MDAssetTypeInfoCombat> Types = new MDCollection<EAssetType, MDAssetTypeInfoCombat>();

		/// <summary>
		/// Same lookup as MDAssetReference.TryGetMeshByAssetType, but over combat types. The result
		/// is an MDMeshInfoCombat returned as its base type, so a caller casts it to reach Weapon.
		/// </summary>
		public bool TryGetMeshByAssetType(EAssetType _type, EMeshState _state, out MDMeshInfo _info)
		{
			_info = null;
			MDAssetTypeInfoCombat byKey = this.Types.GetByKey(_type);
			if (byKey != null)
			{
				_info = byKey.MeshStates.GetByKey(_state);
			}
			return _info != null;
		}
	}
	public class MDAssetTypeInfoCombat : MDCollectionItem<EAssetType>
	{
		public MDCollection<EMeshState, MDMeshInfoCombat> MeshStates = new MDCollection<EMeshState, MDMeshInfoCombat>();
	}
	/// <summary>
	/// Effects are marked as external file references; the sound names are not.
	/// </summary>
	[XmlType("AssetWeapon")]
	public class MDAssetWeapon
	{
		[ExternalFileReference]
		public string MuzzleFlashEffect;

		public string MuzzleFlashSound;

		public MDAssetReferenceSimple Projectile;

		[ExternalFileReference]
		public string ProjectileEffect;

		public string ProjectileSound;

		[ExternalFileReference]
		public string ImpactEffect;

		public MDAssetProjectileBehaviour Behaviour;
	}
	public class MDAssetProjectileBehaviour
	{
		public bool Random;

		public float ReloadTime;

		public List<MDAssetProjectileBurst> Bursts;
	}
	/// <summary>
	/// Only LocatorNames comes from XML, as a list of Name elements. Locators is skipped by
	/// XmlSerializer.
	/// </summary>
	[XmlType("Burst")]
	public class MDAssetProjectileBurst : IXmlConvertable
	{
		[XmlArrayItem("Name")]
		[NonSerialized]
		public List<string> LocatorNames = new List<string>();

		[XmlIgnore]
		public List<uint> Locators;
	}
	[XmlType("LevelAssetReferenceCombat")]
	public class MDLevelAssetReferenceCombat
	{
		public int Level;

		public MDAssetReferenceCombat Asset;

		public MDAssetReference AssetUI;
	}
	/// <summary>
	/// Reference with a single mesh instead of a type and state collection. Mesh is XmlIgnore, so
	/// it is not taken from XML.
	/// </summary>
	public class MDAssetReferenceSimple : MDAssetReferenceBase
	{
		[XmlIgnore]
		public MDMeshInfo Mesh;
	}
	/// <summary>
	/// One mesh variant. Its inherited Id is the mesh state under which it is stored in MeshStates.
	/// </summary>
	public class MDMeshInfo : MDCollectionItem<EMeshState>
	{
		[ExternalFileReference]
		public string FileName;

		[ExternalFileReference]
		public string SkeletonFileName;

		public MDVector3 Scale;

		public MDLocatorList Locators = new MDLocatorList();

		public bool CanRotate360 = true;

		[ExternalFileReference]
		public string EffectSet = "";
	}
	public class MDMeshInfoCombat : MDMeshInfo
	{
		public MDAssetWeapon Weapon;
	}
	/// <summary>
	/// Locator ids grouped by purpose. Each list starts empty, so a missing group reads as no
	/// locators, not null. Local locators are keyed by string.
	/// </summary>
	public class MDLocatorList
	{
		public List<uint> Static = new List<uint>();

		public List<uint> Impact = new List<uint>();

		public List<uint> Muzzle = new List<uint>();

		public List<uint> Dust = new List<uint>();

		public List<uint> SteamrollFront = new List<uint>();

		public List<uint> SteamrollBack = new List<uint>();

		public List<uint> FrontEffect = new List<uint>();

		public List<uint> Upgrade = new List<uint>();

		public List<uint> Rotors = new List<uint>();

		public List<uint> Deco = new List<uint>();

		public MDCollection<string, MDLocalLocator> Local = new MDCollection<string, MDLocalLocator>();
	}
	/// <summary>
	/// The inherited Id (the collection key) and Name are separate fields. Nothing here keeps them
	/// equal.
	/// </summary>
	public class MDLocalLocator : MDCollectionItem<string>
	{
		public string Name;

		public MDVector3 Position;

		public MDQuaternion Orientation;
	}
	[XmlType("AchievementFtueData")]
	public class MDAchievementFtueData
	{
		public EFTUEProgress ProgressAfterComplete;
	}
	/// <summary>
	/// Base of all achievement conditions. ConditionType is set only by the subclass constructor
	/// and is skipped by XmlSerializer, so the XML element type decides it.
	/// </summary>
	public class MDAchievementCondition
	{
		[XmlIgnore]
		public EAchievementConditionType ConditionType;

		protected MDAchievementCondition(EAchievementConditionType _eConditionType)
		{
			this.ConditionType = _eConditionType;
		}

		/// <summary>
		/// Default maximum of 1, for conditions that are either met or not.
		/// </summary>
		public virtual long GetMaxProgress()
		{
			return 1L;
		}
	}
	[XmlType("BuildingAmount")]
	public class MDAchievementConditionBuildingAmount : MDAchievementCondition
	{
		[DefaultValue(0)]
		public int MDBuildingId;

		[global::System.ComponentModel.DefaultValue(EConstructionState.Any)]
		public EConstructionState ConstructionState;

		/// <summary>
		/// DefaultValue only lets XmlSerializer skip writing a field whose value equals it. The
		/// field initializer is what makes an absent element read as 1.
		/// </summary>
		[DefaultValue(1)]
		public int Amount = 1;

		[global::System.ComponentModel.DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType AmountComparisonType = ENumericComparisonType.GreaterOrEqual;

		[global::System.ComponentModel.DefaultValue(1)]
		public int Level = 1;

		[global::System.ComponentModel.DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType LevelComparisonType = ENumericComparisonType.GreaterOrEqual;

		public MDAchievementConditionBuildingAmount() : base(EAchievementConditionType.BuildingAmount)
		{
		}

		/// <summary>
		/// The maximum progress is the target count. For example, Amount = 5 gives 5.
		/// </summary>
		public override long GetMaxProgress()
		{
			return (long)this.Amount;
		}
	}
	[XmlType("MultipleBuildingsAmount")]
	public class MDAchievementConditionMultipleBuildingsAmount : MDAchievementCondition
	{
		/// <summary>
		/// AmountTotal counts buildings across all ids in this array taken together.
		/// </summary>
		public int[] MDBuildingIds;

		[DefaultValue(1)]
		public int AmountTotal = 1;

		[DefaultValue(EConstructionState.Complete)]
		public EConstructionState ConstructionState = EConstructionState.Complete;

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType AmountComparisonType = ENumericComparisonType.GreaterOrEqual;

		[DefaultValue(1)]
		public int Level = 1;

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType LevelComparisonType = ENumericComparisonType.GreaterOrEqual;

		public MDAchievementConditionMultipleBuildingsAmount() : base(EAchievementConditionType.MultipleBuildingsAmount)
		{
		}

		public override long GetMaxProgress()
		{
			return (long)this.AmountTotal;
		}
	}
	[XmlType("FTUEProgress")]
	public class MDAchievementConditionFTUEProgress : MDAchievementCondition
	{
		public EFTUEProgress Progress;

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;

		public MDAchievementConditionFTUEProgress() : base(EAchievementConditionType.FTUEProgress)
		{
		}

		/// <summary>
		/// Progress is measured by the enum's underlying number, so the maximum is the numeric
		/// value of the target step.
		/// </summary>
		public override long GetMaxProgress()
		{
			return (long)this.Progress;
		}
	}
	[XmlType("TechLevel")]
	public class MDAchievementConditionTechLevel : MDAchievementCondition
	{
		public int TechLevel;

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;

		public MDAchievementConditionTechLevel() : base(EAchievementConditionType.TechLevel)
		{
		}

		public override long GetMaxProgress()
		{
			// The target tech level itself is the maximum progress.
			return (long)this.TechLevel;
		}
	}
	[XmlType("AchievementState")]
	public class MDAchievementConditionAchievementState : MDAchievementCondition
	{
		/// <summary>
		/// Values are 1, 2 and 3; no state has the value 0.
		/// </summary>
		public enum EAchievementState
		{
			Visible = 1,
			Solved,
			RewardCollected
		}

		public EAchievement Achievement;

		public MDAchievementConditionAchievementState.EAchievementState State;

		public MDAchievementConditionAchievementState() : base(EAchievementConditionType.AchievementState)
		{
		}

		/// <summary>
		/// Reaching the state is a single yes-or-no step.
		/// </summary>
		public override long GetMaxProgress()
		{
			return 1L;
		}
	}
	[XmlType("ResourcePlundered")]
	public class MDAchievementConditionResourcePlundered : MDAchievementCondition
	{
		public enum ETargetType
		{
			Any,
			AnyCamp,
			PlayerBase,
			GrindCamp,
			SpeedupCamp,
			ProgressCamp,
			Fort,
			Outpost
		}

		public EResourceType ResourceType;

		/// <summary>
		/// Amount has no initializer, so a missing element reads as 0.
		/// </summary>
		public int Amount;

		[DefaultValue(false)]
		public bool InOneAttack;

		/// <summary>
		/// The plunder source defaults to Any when the element is missing from the XML.
		/// </summary>
		[DefaultValue(MDAchievementConditionResourcePlundered.ETargetType.Any)]
		public MDAchievementConditionResourcePlundered.ETargetType PlunderSource;

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;

		public MDAchievementConditionResourcePlundered() : base(EAchievementConditionType.ResourcePlundered)
		{
		}

		public override long GetMaxProgress()
		{
			return (long)this.Amount;
		}
	}
	[XmlType("UpgradeLevel")]
	public class MDAchievementConditionUpgradeLevel : MDAchievementCondition
	{
		public EUpgradeType UpgradeType;

		public int MdUpgradeId;

		[DefaultValue(1)]
		public int Level = 1;

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;

		public MDAchievementConditionUpgradeLevel() : base(EAchievementConditionType.UpgradeLevel)
		{
		}

		public override long GetMaxProgress()
		{
			// The maximum progress is the target upgrade level, 1 unless set.
			return (long)this.Level;
		}
	}
	[XmlType("NpcDestroyed")]
	public class MDAchievementConditionNpcDestroyed : MDAchievementCondition
	{
		public enum ENpcType
		{
			Any,
			AnyCamp,
			GrindCamp,
			ProgressCamp,
			SpeedupCamp,
			Fort,
			Outpost,
			BossCamp,
			ItemCamp,
			AnyGrindAndSpeedup
		}

		[DefaultValue(MDAchievementConditionNpcDestroyed.ENpcType.Any)]
		public MDAchievementConditionNpcDestroyed.ENpcType NpcType;

		/// <summary>
		/// Level has no initializer and defaults to 0; it is compared with LevelComparisonType.
		/// </summary>
		[DefaultValue(0)]
		public int Level;

		[DefaultValue(1)]
		public int Amount = 1;

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType LevelComparisonType = ENumericComparisonType.GreaterOrEqual;

		public MDAchievementConditionNpcDestroyed() : base(EAchievementConditionType.NpcDestroyed)
		{
		}

		public override long GetMaxProgress()
		{
			return (long)this.Amount;
		}
	}
	[XmlType("NpcConqured")]
	public class MDAchievementConditionNpcConquered : MDAchievementCondition
	{
		/// <summary>
		/// Unlike Amount, NpcType here uses ENPCBaseType, not the nested ENpcType of
		/// MDAchievementConditionNpcDestroyed.
		/// </summary>
		[DefaultValue(ENPCBaseType.Fort)]
		public ENPCBaseType NpcType = ENPCBaseType.Fort;

		[DefaultValue(1)]
		public int Amount = 1;

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;

		public MDAchievementConditionNpcConquered() : base(EAchievementConditionType.NpcConquered)
		{
		}

		public override long GetMaxProgress()
		{
			return (long)this.Amount;
		}
	}
	[XmlType("BaseMoved")]
	public class MDAchievementConditionBaseMoved : MDAchievementCondition
	{
		[DefaultValue(1)]
		public int Amount = 1;

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;

		public MDAchievementConditionBaseMoved() : base(EAchievementConditionType.BaseMoved)
		{
		}

		public override long GetMaxProgress()
		{
			// Each base move counts as one step toward Amount, which defaults to 1.
			return (long)this.Amount;
		}
	}
	[XmlType("TacticalWeaponUsed")]
	public class MDAchievementConditionTacticalWeaponUsed : MDAchievementCondition
	{
		[DefaultValue(1)]
		public int Amount = 1;

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;

		public MDAchievementConditionTacticalWeaponUsed() : base(EAchievementConditionType.TacticalWeaponUsed)
		{
		}

		public override long GetMaxProgress()
		{
			// Amount is the number of uses needed, 1 by default.
			return (long)this.Amount;
		}
	}
	[XmlType("AllianceJoined")]
	public class MDAchievementConditionAllianceJoined : MDAchievementCondition
	{
		public MDAchievementConditionAllianceJoined() : base(EAchievementConditionType.AllianceJoined)
		{
		}

		public override long GetMaxProgress()
		{
			// Joining counts as one step, so the maximum is 1.
			return 1L;
		}
	}
	[XmlType("FuelRodUsed")]
	public class MDAchievementConditionFuelRodUsed : MDAchievementCondition
	{
		[DefaultValue(1)]
		public int Size = 1;

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;

		public MDAchievementConditionFuelRodUsed() : base(EAchievementConditionType.FuelRodUsed)
		{
		}

		public override long GetMaxProgress()
		{
			// Size is the maximum progress, 1 by default.
			return (long)this.Size;
		}
	}
	[XmlType("DistanceMovedToWashington")]
	public class MDAchievementConditionDistanceMovedToWashington : MDAchievementCondition
	{
		public int Amount;

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;

		public MDAchievementConditionDistanceMovedToWashington() : base(EAchievementConditionType.DistanceMovedToWashington)
		{
		}

		public override long GetMaxProgress()
		{
			return (long)this.Amount;
		}
	}
	[XmlType("DistanceFromWashington")]
	public class MDAchievementConditionDistanceFromWashington : MDAchievementCondition
	{
		public int Amount;

		/// <summary>
		/// Unlike the other conditions in this file, the default comparison is LessOrEqual, so a
		/// smaller distance meets the condition.
		/// </summary>
		[DefaultValue(ENumericComparisonType.LessOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.LessOrEqual;

		public MDAchievementConditionDistanceFromWashington() : base(EAchievementConditionType.DistanceFromWashington)
		{
		}

		public override long GetMaxProgress()
		{
			return (long)this.Amount;
		}
	}
	[XmlType("FortsOwned")]
	public class MDAchievementConditionFortsOwned : MDAchievementCondition
	{
		public int Amount;

		/// <summary>
		/// MinLevel defaults to 0. Amount has no initializer and also reads as 0 when the element
		/// is missing.
		/// </summary>
		[DefaultValue(0)]
		public int MinLevel;

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;

		public MDAchievementConditionFortsOwned() : base(EAchievementConditionType.FortsOwned)
		{
		}

		public override long GetMaxProgress()
		{
			return (long)this.Amount;
		}
	}
	[XmlType("PlayerBasesDestroyed")]
	public class MDAchievementConditionPlayerBasesDestroyed : MDAchievementCondition
	{
		public int Amount;

		[DefaultValue(ENumericComparisonType.GreaterOrEqual)]
		public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;

		public MDAchievementConditionPlayerBasesDestroyed() : base(EAchievementConditionType.PlayerBasesDestroyed)
		{
		}

		public override long GetMaxProgress()
		{
			// The number of destroyed player bases, as a long, is the maximum progress.
			return (long)this.Amount;
		}
	}
}
