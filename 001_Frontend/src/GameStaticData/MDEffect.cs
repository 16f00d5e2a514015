/*
 * Lists effect file paths per building shape: one set for buildings and a smaller set for units,
 * both keyed by EBuildingShape. Every path is a string tagged ExternalFileReference, and any
 * effect the XML omits stays null.
 */
using System.Xml.Serialization;

namespace GameStaticData
{	
	/// <summary>
	/// Covers placement, construction, upgrade and level-upgrade stages plus indicator and
	/// highlight effects. Because the set is keyed by shape, buildings of one shape share one set.
	/// </summary>
	[XmlType("BuildingEffect")]
	public class MDBuildingEffectPaths : MDCollectionItem<EBuildingShape>
	{
		 
		[ExternalFileReference]
		public string Selected;
		[ExternalFileReference]
		public string MoveBuildingScout;
		[ExternalFileReference]
		public string MoveArrows;
		[ExternalFileReference]
		public string OnFingerMove;
		[ExternalFileReference]
		public string OnFingerCreate;
		[ExternalFileReference]
		public string OnGridValid;
		[ExternalFileReference]
		public string OnGridInvalid;
		[ExternalFileReference]
		public string CapacityUnlockedEffect;
		[ExternalFileReference]
		public string ConstructionStarted;
		[ExternalFileReference]
		public string ConstructionCanceled;
		[ExternalFileReference]
		public string UpgradeStarted;
		[ExternalFileReference]
		public string UpgradeFinished;
		[ExternalFileReference]
		public string LevelUpgradeStarted;
		[ExternalFileReference]
		public string LevelUpgradeFinished;
		[ExternalFileReference]
		public string LevelUpgradeIndicatorTechLvlReq;
		[ExternalFileReference]
		public string LevelUpgradeIndicatorPower;
		[ExternalFileReference]
		public string LevelUpgradeIndicatorNoPower;
		[ExternalFileReference]
		public string GuidedAchievementHighlight;
		[ExternalFileReference]
		public string MoveBuildingTarget;
}

	/// <summary>
	/// Units are keyed by EBuildingShape too and carry only the four upgrade-stage paths.
	/// </summary>
	[XmlType("UnitEffect")]
	public class MDUnitEffectPaths : MDCollectionItem<EBuildingShape>
	{
		[ExternalFileReference]
		public string UpgradeStarted;
		[ExternalFileReference]
		public string UpgradeFinished;
		[ExternalFileReference]
		public string LevelUpgradeStarted;
		[ExternalFileReference]
		public string LevelUpgradeFinished;
	}
}
