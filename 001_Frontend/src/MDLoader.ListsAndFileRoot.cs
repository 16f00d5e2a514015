/*
 * Reads baked static game data from a binary stream through a set of generic-shaped readers for
 * lists, arrays and keyed collections. LoadMDFileStructureRootBaked checks a fixed header and
 * fills a shared table of reference objects. It then builds the MDMain root, whose nested loaders
 * call the readers here. Every reader starts with a marker byte: 0 yields null, 1 reads an Int32
 * index into that references table and returns the stored object, and any other value means the
 * contents follow inline as an Int32 count and that many elements. Polymorphic element types carry
 * a full type-name string before each element, and that string picks the concrete loader. All
 * readers consume the stream strictly in sequence, so each must read exactly the bytes its writer
 * produced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameStaticData;
using GameStaticData.Util;

public static partial class MDLoader
{
	/// <summary>
	/// Reads a list whose elements may be either highlight subtype. Example: marker 2, count 2,
	/// then "GameStaticData.MDGuidedAchievementHighlightUIElement" with its fields, then
	/// "GameStaticData.MDGuidedAchievementHighlightWorldElement" with its fields, gives a two-item
	/// list in that order.
	/// </summary>
	static List<MDGuidedAchievementHighlight> LoadList_1_MDGuidedAchievementHighlight(BinaryReader reader, object[] references)
	{
		// Only 0 and 1 return early; any other byte value, not one particular value, falls through
		// to the inline read below.
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			// The cast throws InvalidCastException if the slot holds another type, a slot holding
			// null yields null, and an index outside the table throws.
			return (List<MDGuidedAchievementHighlight>)references[reader.ReadInt32()];
		}
		}
		// The list built here is returned without being placed in references.
		List<MDGuidedAchievementHighlight> listOfOBJECTS = new List<MDGuidedAchievementHighlight>();
		// A zero or negative count skips the loop and yields an empty list rather than null.
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			MDGuidedAchievementHighlight obj = null;
			// The type name written before each element picks the loader and must match exactly,
			// namespace included.
			switch (reader.ReadString())
			{
			case "GameStaticData.MDGuidedAchievementHighlightUIElement":
			{
				obj = LoadMDGuidedAchievementHighlightUIElement(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementHighlightWorldElement":
			{
				obj = LoadMDGuidedAchievementHighlightWorldElement(reader, references);
				break;
			}
			default:
			{
				// An unknown name ends the whole load, because the stream gives no length with
				// which to skip the unknown element's bytes.
				throw new Exception();
			}
			}
			listOfOBJECTS.Add(obj);
		}
		return listOfOBJECTS;
	}
	
	/// <summary>
	/// Elements are one concrete type, so no type name precedes them; each is read directly by
	/// LoadMDGuidedAchievementStep in stream order.
	/// </summary>
	static List<MDGuidedAchievementStep> LoadList_1_MDGuidedAchievementStep(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (List<MDGuidedAchievementStep>)references[reader.ReadInt32()];
		}
		}
		List<MDGuidedAchievementStep> listOfOBJECTS = new List<MDGuidedAchievementStep>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			MDGuidedAchievementStep obj = LoadMDGuidedAchievementStep(reader, references);
			listOfOBJECTS.Add(obj);
		}
		return listOfOBJECTS;
	}
	
	static List<MDGuidedAchievementStepCondition> LoadList_1_MDGuidedAchievementStepCondition(BinaryReader reader, object[] references)
	{
		// When Frontend.Version.UseOldVersion is set, the whole read goes to the alternate loader
		// named on this line before any byte is consumed, so the layout below applies only when
		// the flag is off.
		if(Frontend.Version.UseOldVersion) return LoadList_1_MDGuidedAchievementStepCondition_Original(reader, references);
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (List<MDGuidedAchievementStepCondition>)references[reader.ReadInt32()];
		}
		}
		List<MDGuidedAchievementStepCondition> listOfOBJECTS = new List<MDGuidedAchievementStepCondition>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			MDGuidedAchievementStepCondition obj = null;
			// Each condition element is preceded by one of the type names below, and the list
			// keeps conditions in the order they were written.
			switch (reader.ReadString())
			{
			case "GameStaticData.MDGuidedAchievementStepConditionRegionObjectInRange":
			{
				obj = LoadMDGuidedAchievementStepConditionRegionObjectInRange(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionRegionMoveBase":
			{
				obj = LoadMDGuidedAchievementStepConditionRegionMoveBase(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionLetGoHack":
			{
				obj = LoadMDGuidedAchievementStepConditionLetGoHack(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionCurrentViewType":
			{
				obj = LoadMDGuidedAchievementStepConditionCurrentViewType(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionCurrentViewMode":
			{
				obj = LoadMDGuidedAchievementStepConditionCurrentViewMode(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionUIWindowOpen":
			{
				obj = LoadMDGuidedAchievementStepConditionUIWindowOpen(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionBaseBuildingConstructionState":
			{
				obj = LoadMDGuidedAchievementStepConditionBaseBuildingConstructionState(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionBaseBuildingPlacementState":
			{
				obj = LoadMDGuidedAchievementStepConditionBaseBuildingPlacementState(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionBaseCurrentSelection":
			{
				obj = LoadMDGuidedAchievementStepConditionBaseCurrentSelection(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionBaseTechLevel":
			{
				obj = LoadMDGuidedAchievementStepConditionBaseTechLevel(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionBaseResearchState":
			{
				obj = LoadMDGuidedAchievementStepConditionBaseResearchState(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionCombatPointsState":
			{
				obj = LoadMDGuidedAchievementStepConditionCombatPointsState(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionRecruitmentRebuildArmyAvailable":
			{
				obj = LoadMDGuidedAchievementStepConditionRecruitmentRebuildArmyAvailable(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionRegionSupportableObjectInRange":
			{
				obj = LoadMDGuidedAchievementStepConditionRegionSupportableObjectInRange(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionRegionCurrentSelection":
			{
				obj = LoadMDGuidedAchievementStepConditionRegionCurrentSelection(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionCombatPlayedOut":
			{
				obj = LoadMDGuidedAchievementStepConditionCombatPlayedOut(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionCombatCanPlayOut":
			{
				obj = LoadMDGuidedAchievementStepConditionCombatCanPlayOut(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionCombatPlayOutSelection":
			{
				obj = LoadMDGuidedAchievementStepConditionCombatPlayOutSelection(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionCombatResult":
			{
				obj = LoadMDGuidedAchievementStepConditionCombatResult(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionCombatState":
			{
				obj = LoadMDGuidedAchievementStepConditionCombatState(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionCombatTWState":
			{
				obj = LoadMDGuidedAchievementStepConditionCombatTWState(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionCollectReward":
			{
				obj = LoadMDGuidedAchievementStepConditionCollectReward(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionBaseFuelRodCount":
			{
				obj = LoadMDGuidedAchievementStepConditionBaseFuelRodCount(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionBaseFuelRodUseCount":
			{
				obj = LoadMDGuidedAchievementStepConditionBaseFuelRodUseCount(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionPlayerHasResources":
			{
				obj = LoadMDGuidedAchievementStepConditionPlayerHasResources(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionPlayerHasItem":
			{
				obj = LoadMDGuidedAchievementStepConditionPlayerHasItem(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionPlayerSupportSent":
			{
				obj = LoadMDGuidedAchievementStepConditionPlayerSupportSent(reader, references);
				break;
			}
			case "GameStaticData.MDGuidedAchievementStepConditionAchievementState":
			{
				obj = LoadMDGuidedAchievementStepConditionAchievementState(reader, references);
				break;
			}
			default:
			{
				// Any name not listed above throws, so adding a condition subtype to the data
				// needs a matching case here.
				throw new Exception();
			}
			}
			listOfOBJECTS.Add(obj);
		}
		return listOfOBJECTS;
	}
	
	/// <summary>
	/// Groups are a single concrete type, read one after another by
	/// LoadMDGuidedAchievementStepConditionGroup with no per-element type name.
	/// </summary>
	static List<MDGuidedAchievementStepConditionGroup> LoadList_1_MDGuidedAchievementStepConditionGroup(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (List<MDGuidedAchievementStepConditionGroup>)references[reader.ReadInt32()];
		}
		}
		List<MDGuidedAchievementStepConditionGroup> listOfOBJECTS = new List<MDGuidedAchievementStepConditionGroup>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			MDGuidedAchievementStepConditionGroup obj = LoadMDGuidedAchievementStepConditionGroup(reader, references);
			listOfOBJECTS.Add(obj);
		}
		return listOfOBJECTS;
	}
	
	static List<MDItemEffectBase> LoadList_1_MDItemEffectBase(BinaryReader reader, object[] references)
	{
		// The UseOldVersion check runs before the marker byte is read, so with the flag set this
		// method reads nothing itself.
		if(Frontend.Version.UseOldVersion) return LoadList_1_MDItemEffectBase_Original(reader, references);
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (List<MDItemEffectBase>)references[reader.ReadInt32()];
		}
		}
		List<MDItemEffectBase> listOfOBJECTS = new List<MDItemEffectBase>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			MDItemEffectBase obj = null;
			// Each item effect is preceded by its type name, and ten subtypes are accepted; any
			// other name throws below.
			switch (reader.ReadString())
			{
			case "GameStaticData.MDItemEffectUnlockBuilding":
			{
				obj = LoadMDItemEffectUnlockBuilding(reader, references);
				break;
			}
			case "GameStaticData.MDItemEffectCombatTacticalWeaponPlayout":
			{
				obj = LoadMDItemEffectCombatTacticalWeaponPlayout(reader, references);
				break;
			}
			case "GameStaticData.MDItemEffectCombatUnitPlacement":
			{
				obj = LoadMDItemEffectCombatUnitPlacement(reader, references);
				break;
			}
			case "GameStaticData.MDItemEffectGrantCommandPoints":
			{
				obj = LoadMDItemEffectGrantCommandPoints(reader, references);
				break;
			}
			case "GameStaticData.MDItemEffectGrantTacticalWeaponPoints":
			{
				obj = LoadMDItemEffectGrantTacticalWeaponPoints(reader, references);
				break;
			}
			case "GameStaticData.MDItemEffectGrantXP":
			{
				obj = LoadMDItemEffectGrantXP(reader, references);
				break;
			}
			case "GameStaticData.MDItemEffectSetFTUEProgress":
			{
				obj = LoadMDItemEffectSetFTUEProgress(reader, references);
				break;
			}
			case "GameStaticData.MDItemEffectSpawnItemCamp":
			{
				obj = LoadMDItemEffectSpawnItemCamp(reader, references);
				break;
			}
			case "GameStaticData.MDItemEffectUnlockTacticalWeapon":
			{
				obj = LoadMDItemEffectUnlockTacticalWeapon(reader, references);
				break;
			}
			case "GameStaticData.MDItemEffectUnlockUnitOffense":
			{
				obj = LoadMDItemEffectUnlockUnitOffense(reader, references);
				break;
			}
			default:
			{
				throw new Exception();
			}
			}
			listOfOBJECTS.Add(obj);
		}
		return listOfOBJECTS;
	}
	
	/// <summary>
	/// Each element is a whole array read by LoadMDLevelAssetReferenceArray, so the count here is
	/// the number of arrays, not the number of asset references.
	/// </summary>
	static List<MDLevelAssetReference[]> LoadList_1_MDLevelAssetReferenceArray(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (List<MDLevelAssetReference[]>)references[reader.ReadInt32()];
		}
		}
		List<MDLevelAssetReference[]> listOfOBJECTS = new List<MDLevelAssetReference[]>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			MDLevelAssetReference[] obj = LoadMDLevelAssetReferenceArray(reader, references);
			listOfOBJECTS.Add(obj);
		}
		return listOfOBJECTS;
	}
	
	/// <summary>
	/// Same shape as the level asset array list above, but each element is read as a combat asset
	/// array.
	/// </summary>
	static List<MDLevelAssetReferenceCombat[]> LoadList_1_MDLevelAssetReferenceCombatArray(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (List<MDLevelAssetReferenceCombat[]>)references[reader.ReadInt32()];
		}
		}
		List<MDLevelAssetReferenceCombat[]> listOfOBJECTS = new List<MDLevelAssetReferenceCombat[]>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			MDLevelAssetReferenceCombat[] obj = LoadMDLevelAssetReferenceCombatArray(reader, references);
			listOfOBJECTS.Add(obj);
		}
		return listOfOBJECTS;
	}
	
	/// <summary>
	/// Locators are read one after another by LoadMDLocalLocator with no per-element type name.
	/// </summary>
	static List<MDLocalLocator> LoadList_1_MDLocalLocator(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (List<MDLocalLocator>)references[reader.ReadInt32()];
		}
		}
		List<MDLocalLocator> listOfOBJECTS = new List<MDLocalLocator>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			MDLocalLocator obj = LoadMDLocalLocator(reader, references);
			listOfOBJECTS.Add(obj);
		}
		return listOfOBJECTS;
	}
	
	/// <summary>
	/// Mission conditions are polymorphic, and only the forts-lost and forts-conquered names are
	/// accepted here.
	/// </summary>
	static List<MDMissionCondition> LoadList_1_MDMissionCondition(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (List<MDMissionCondition>)references[reader.ReadInt32()];
		}
		}
		List<MDMissionCondition> listOfOBJECTS = new List<MDMissionCondition>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			MDMissionCondition obj = null;
			switch (reader.ReadString())
			{
			case "GameStaticData.MDMissionConditionFortsLost":
			{
				obj = LoadMDMissionConditionFortsLost(reader, references);
				break;
			}
			case "GameStaticData.MDMissionConditionFortsConquered":
			{
				obj = LoadMDMissionConditionFortsConquered(reader, references);
				break;
			}
			default:
			{
				throw new Exception();
			}
			}
			listOfOBJECTS.Add(obj);
		}
		return listOfOBJECTS;
	}
	
	/// <summary>
	/// Requirements accept three names: tech level, FTUE step and HQ level. Example: count 1, then
	/// "GameStaticData.MDMissionRequirementHQLevel" and its fields, gives one HQ-level requirement.
	/// </summary>
	static List<MDMissionRequirement> LoadList_1_MDMissionRequirement(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (List<MDMissionRequirement>)references[reader.ReadInt32()];
		}
		}
		List<MDMissionRequirement> listOfOBJECTS = new List<MDMissionRequirement>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			MDMissionRequirement obj = null;
			switch (reader.ReadString())
			{
			case "GameStaticData.MDMissionRequirementTechLevel":
			{
				obj = LoadMDMissionRequirementTechLevel(reader, references);
				break;
			}
			case "GameStaticData.MDMissionRequirementFTUEStep":
			{
				obj = LoadMDMissionRequirementFTUEStep(reader, references);
				break;
			}
			case "GameStaticData.MDMissionRequirementHQLevel":
			{
				obj = LoadMDMissionRequirementHQLevel(reader, references);
				break;
			}
			default:
			{
				throw new Exception();
			}
			}
			listOfOBJECTS.Add(obj);
		}
		return listOfOBJECTS;
	}
	
	/// <summary>
	/// Background effects are a single concrete type, each read by LoadMDNewsRoomBackgroundEffect
	/// in stream order.
	/// </summary>
	static List<MDNewsRoomBackgroundEffect> LoadList_1_MDNewsRoomBackgroundEffect(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (List<MDNewsRoomBackgroundEffect>)references[reader.ReadInt32()];
		}
		}
		List<MDNewsRoomBackgroundEffect> listOfOBJECTS = new List<MDNewsRoomBackgroundEffect>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			MDNewsRoomBackgroundEffect obj = LoadMDNewsRoomBackgroundEffect(reader, references);
			listOfOBJECTS.Add(obj);
		}
		return listOfOBJECTS;
	}
	
	/// <summary>
	/// Picking boxes use the plain marker, count and element layout with no type names.
	/// </summary>
	static List<MDPickingBox> LoadList_1_MDPickingBox(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (List<MDPickingBox>)references[reader.ReadInt32()];
		}
		}
		List<MDPickingBox> listOfOBJECTS = new List<MDPickingBox>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			MDPickingBox obj = LoadMDPickingBox(reader, references);
			listOfOBJECTS.Add(obj);
		}
		return listOfOBJECTS;
	}
	
	/// <summary>
	/// Triggers are read one after another by LoadMDRateMyAppFuelRodTrigger.
	/// </summary>
	static List<MDRateMyAppFuelRodTrigger> LoadList_1_MDRateMyAppFuelRodTrigger(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (List<MDRateMyAppFuelRodTrigger>)references[reader.ReadInt32()];
		}
		}
		List<MDRateMyAppFuelRodTrigger> listOfOBJECTS = new List<MDRateMyAppFuelRodTrigger>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			MDRateMyAppFuelRodTrigger obj = LoadMDRateMyAppFuelRodTrigger(reader, references);
			listOfOBJECTS.Add(obj);
		}
		return listOfOBJECTS;
	}
	
	/// <summary>
	/// Resource exchanges follow the same non-polymorphic layout as the lists above.
	/// </summary>
	static List<MDResourceExchange> LoadList_1_MDResourceExchange(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (List<MDResourceExchange>)references[reader.ReadInt32()];
		}
		}
		List<MDResourceExchange> listOfOBJECTS = new List<MDResourceExchange>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			MDResourceExchange obj = LoadMDResourceExchange(reader, references);
			listOfOBJECTS.Add(obj);
		}
		return listOfOBJECTS;
	}
	
	/// <summary>
	/// Server languages are each read by LoadMDServerLanguage in stream order.
	/// </summary>
	static List<MDServerLanguage> LoadList_1_MDServerLanguage(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (List<MDServerLanguage>)references[reader.ReadInt32()];
		}
		}
		List<MDServerLanguage> listOfOBJECTS = new List<MDServerLanguage>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			MDServerLanguage obj = LoadMDServerLanguage(reader, references);
			listOfOBJECTS.Add(obj);
		}
		return listOfOBJECTS;
	}
	
	static List<MDStoryModifier> LoadList_1_MDStoryModifier(BinaryReader reader, object[] references)
	{
		// As with the other flag checks, this hands off before the marker byte is read, so the
		// bytes below are read only when UseOldVersion is off.
		if(Frontend.Version.UseOldVersion) return LoadList_1_MDStoryModifier_Original(reader, references);
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (List<MDStoryModifier>)references[reader.ReadInt32()];
		}
		}
		List<MDStoryModifier> listOfOBJECTS = new List<MDStoryModifier>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			MDStoryModifier obj = null;
			// Story modifiers accept only the unit and tactical weapon modifier names.
			switch (reader.ReadString())
			{
			case "GameStaticData.MDStoryUnitModifier":
			{
				obj = LoadMDStoryUnitModifier(reader, references);
				break;
			}
			case "GameStaticData.MDStoryTacticalWeaponModifier":
			{
				obj = LoadMDStoryTacticalWeaponModifier(reader, references);
				break;
			}
			default:
			{
				throw new Exception();
			}
			}
			listOfOBJECTS.Add(obj);
		}
		return listOfOBJECTS;
	}
	
	/// <summary>
	/// Vectors are read by LoadMDVector3 in sequence, with no per-element marker or type name read
	/// here.
	/// </summary>
	static List<MDVector3> LoadList_1_MDVector3(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (List<MDVector3>)references[reader.ReadInt32()];
		}
		}
		List<MDVector3> listOfOBJECTS = new List<MDVector3>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			MDVector3 obj = LoadMDVector3(reader, references);
			listOfOBJECTS.Add(obj);
		}
		return listOfOBJECTS;
	}
	
	/// <summary>
	/// Unlike the object lists, each string element carries its own presence byte rather than a
	/// type name.
	/// </summary>
	static List<string> LoadList_1_String(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (List<string>)references[reader.ReadInt32()];
		}
		}
		List<string> listOfOBJECTS = new List<string>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			// A 0 byte stores null; any other value is followed by a BinaryReader length-prefixed
			// string. Example: count 2, then bytes 0, 1, "abc" yields [null, "abc"].
			string obj = reader.ReadByte() == 0 ? null : reader.ReadString();
			listOfOBJECTS.Add(obj);
		}
		return listOfOBJECTS;
	}
	
	/// <summary>
	/// Elements are raw four-byte little-endian UInt32 values with no per-element flag, so a null
	/// element cannot occur.
	/// </summary>
	static List<uint> LoadList_1_UInt32(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (List<uint>)references[reader.ReadInt32()];
		}
		}
		List<uint> listOfOBJECTS = new List<uint>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			uint obj = reader.ReadUInt32();
			listOfOBJECTS.Add(obj);
		}
		return listOfOBJECTS;
	}
	
	static int[] LoadInt32Array(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (int[])references[reader.ReadInt32()];
		}
		}
		// The length read here sizes the array up front instead of growing a list.
		int length = reader.ReadInt32();
		// Unlike the list readers, a negative length makes this allocation throw OverflowException
		// instead of giving an empty result.
		int[] array = new int[length];
		for (int i = 0; i < length; i++)
		{
			array[i] = reader.ReadInt32();
		}
		return array;
	}
	
	/// <summary>
	/// Same layout as LoadInt32Array, but each element takes eight bytes read with ReadInt64.
	/// </summary>
	static long[] LoadInt64Array(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (long[])references[reader.ReadInt32()];
		}
		}
		int length = reader.ReadInt32();
		long[] array = new long[length];
		for (int i = 0; i < length; i++)
		{
			array[i] = reader.ReadInt64();
		}
		return array;
	}
	
	/// <summary>
	/// Each element uses the same 0-means-null presence byte as LoadList_1_String, inside a
	/// fixed-length array.
	/// </summary>
	static string[] LoadStringArray(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (string[])references[reader.ReadInt32()];
		}
		}
		int length = reader.ReadInt32();
		string[] array = new string[length];
		for (int i = 0; i < length; i++)
		{
			array[i] = reader.ReadByte() == 0 ? null : reader.ReadString();
		}
		return array;
	}
	
	public static MDMain LoadMDFileStructureRootBaked(BinaryReader reader)
	{
		// The four header words are compared in order and || stops at the first mismatch, so a
		// file with a wrong first word throws after reading only four bytes.
		if (reader.ReadUInt32() != 1812902563u || reader.ReadUInt32() != 270844353u || reader.ReadUInt32() != 2547817153u || reader.ReadUInt32() != 3820879868u)
		{
			throw new Exception();
		}
		// The next four UInt32 words are read only to move the stream forward; their values are
		// not used here.
		reader.ReadUInt32();
		reader.ReadUInt32();
		reader.ReadUInt32();
		reader.ReadUInt32();
		{
			// The reference count comes first, and then each entry follows in sequence, so slot i
			// holds the i-th reference object in the stream.
			int length = reader.ReadInt32();
			object[] referencesArray = new object[length];
			for (int i = 0; i < referencesArray.Length; i++)
			{
				// Every slot is filled before LoadMDMain runs, which lets the marker-1 paths in
				// the readers above index into a complete table.
				referencesArray[i] = LoadReferenceObject(reader);
			}
			// MDMain.
			MDMain MDMainROOT = LoadMDMain(reader, referencesArray);
			// Load preload data.
			MDMainROOT.LoadPreload(reader);
			// The root is returned only after LoadPreload has read from the same reader, so the
			// reader is left positioned after the preload section.
			return MDMainROOT;
		}
	}
	
	/// <summary>
	/// Builds an MDCollection keyed by ERegionObjectType from the same marker, count and type-name
	/// layout as the polymorphic lists, accepting four region-object subtypes.
	/// </summary>
	static MDCollection<ERegionObjectType, MDRegionObject> LoadOldMDCollection_2_ERegionObjectType_MDRegionObject(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (MDCollection<ERegionObjectType, MDRegionObject>)references[reader.ReadInt32()];
		}
		}
		// A fresh collection is filled through Add, and like the lists it is not stored in
		// references.
		MDCollection<ERegionObjectType, MDRegionObject> listOfOBJECTS = new MDCollection<ERegionObjectType, MDRegionObject>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			MDRegionObject obj = null;
			switch (reader.ReadString())
			{
			case "GameStaticData.MDRegionObjectBase":
			{
				obj = LoadMDRegionObjectBase(reader, references);
				break;
			}
			case "GameStaticData.MDRegionObjectNuke":
			{
				obj = LoadMDRegionObjectNuke(reader, references);
				break;
			}
			case "GameStaticData.MDRegionObjectRuin":
			{
				obj = LoadMDRegionObjectRuin(reader, references);
				break;
			}
			case "GameStaticData.MDRegionObjectBlocker":
			{
				obj = LoadMDRegionObjectBlocker(reader, references);
				break;
			}
			default:
			{
				throw new Exception();
			}
			}
			// Add receives only the element, so whatever key the collection uses is taken inside
			// MDCollection, not read from the stream here.
			listOfOBJECTS.Add(obj);
		}
		return listOfOBJECTS;
	}
	
	/// <summary>
	/// Same collection layout as the region-object reader, keyed by ETacticalWeapon, with damage,
	/// disable and heal as the only accepted subtypes.
	/// </summary>
	static MDCollection<ETacticalWeapon, MDTacticalWeapon> LoadOldMDCollection_2_ETacticalWeapon_MDTacticalWeapon(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
		{
			return null;
		}
		case 1:
		{
			return (MDCollection<ETacticalWeapon, MDTacticalWeapon>)references[reader.ReadInt32()];
		}
		}
		MDCollection<ETacticalWeapon, MDTacticalWeapon> listOfOBJECTS = new MDCollection<ETacticalWeapon, MDTacticalWeapon>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			MDTacticalWeapon obj = null;
			switch (reader.ReadString())
			{
			case "GameStaticData.MDTacticalWeaponDamage":
			{
				obj = LoadMDTacticalWeaponDamage(reader, references);
				break;
			}
			case "GameStaticData.MDTacticalWeaponDisable":
			{
				obj = LoadMDTacticalWeaponDisable(reader, references);
				break;
			}
			case "GameStaticData.MDTacticalWeaponHeal":
			{
				obj = LoadMDTacticalWeaponHeal(reader, references);
				break;
			}
			default:
			{
				// An unlisted weapon type name throws and stops the whole load, as in the other
				// polymorphic readers.
				throw new Exception();
			}
			}
			// Elements are added in stream order, one Add per element read.
			listOfOBJECTS.Add(obj);
		}
		return listOfOBJECTS;
	}
}
