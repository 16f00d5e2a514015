/*
 * Reads keyed collections of static game data from a binary stream, one method per pair of key and
 * element types, all as static members of the partial MDLoader class. Each method reads a one-byte
 * tag. Tag 0 gives null, and tag 1 gives an entry from the shared references array, chosen by a
 * following Int32 index. Any other tag starts an inline collection: an Int32 element count
 * followed by that many elements, each decoded by the matching per-type loader and added in stream
 * order. The reader is consumed strictly in sequence, so each element loader must read exactly the
 * bytes written for it, or every later field shifts. Three methods read a class-name string before
 * each element to pick a subtype loader, and two of them first hand the whole read to a legacy
 * loader when Frontend.Version.UseOldVersion is set.
 */
using System;
using System.IO;

using GameStaticData;

public static partial class MDLoader
{
	/// <summary>
	/// Decodes one nullable, possibly shared collection of MDAspectInformation. The layout read
	/// here is the one the other plain loaders in this class repeat; they differ only in the
	/// element loader they call.
	/// </summary>
	static MDCollection<GameStaticData.EAspectType, MDAspectInformation> LoadMDCollection_2_EAspectType_MDAspectInformation(BinaryReader reader, object[] references)
    {
        // The tag byte is read before anything else and decides how many bytes follow. After tag 0
        // nothing more is consumed, so the next byte belongs to whatever field the caller reads
        // next.
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            // Tag 1 marks a shared instance. The next four bytes are a little-endian Int32 index
            // into references, so bytes 01 05 00 00 00 return references[5]. An index outside the
            // array throws IndexOutOfRangeException, and an entry of another type fails the cast
            // with InvalidCastException. Nothing here writes into references, so the array must
            // already hold the target.
            return (MDCollection<GameStaticData.EAspectType, MDAspectInformation>) references[reader.ReadInt32()];
        default:
            // Any tag other than 0 or 1 builds a fresh collection, so tags 2 through 255 all mean
            // inline data.
            MDCollection<GameStaticData.EAspectType, MDAspectInformation> variable = new MDCollection<GameStaticData.EAspectType, MDAspectInformation>();
            // The count is read once, before the loop. For bytes 02 03 00 00 00 the count is 3 and
            // exactly three elements are decoded. A count of zero, or a negative value, skips the
            // loop and yields an empty, non-null collection.
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                // The same reader and references array are passed down. The element loader must
                // stop exactly at the end of its element, because the next iteration reads from
                // wherever it leaves the reader.
                MDAspectInformation currentElement = LoadMDAspectInformation(reader, references);
                // Elements are added in the order they appear in the stream. How Add files each
                // one under its key is decided by MDCollection, not here.
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Reads MDBuildingRequirement elements with the same tag, index and count layout. A stream
	/// holding tag 0 yields null and consumes only that single byte.
	/// </summary>
	static MDCollection<GameStaticData.EAspectType, MDBuildingRequirement> LoadMDCollection_2_EAspectType_MDBuildingRequirement(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            // A shared hit consumes five bytes in all, one tag byte and four index bytes, and
            // returns the referenced object without reading any elements.
            return (MDCollection<GameStaticData.EAspectType, MDBuildingRequirement>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EAspectType, MDBuildingRequirement> variable = new MDCollection<GameStaticData.EAspectType, MDBuildingRequirement>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDBuildingRequirement currentElement = LoadMDBuildingRequirement(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Builds the MDAssetTypeInfo collection. With tag 2 and count 0 it reads exactly five bytes
	/// and returns an empty collection rather than null, so callers can tell an absent collection
	/// from an empty one.
	/// </summary>
	static MDCollection<GameStaticData.EAssetType, MDAssetTypeInfo> LoadMDCollection_2_EAssetType_MDAssetTypeInfo(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.EAssetType, MDAssetTypeInfo>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EAssetType, MDAssetTypeInfo> variable = new MDCollection<GameStaticData.EAssetType, MDAssetTypeInfo>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDAssetTypeInfo currentElement = LoadMDAssetTypeInfo(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Loads MDAssetTypeInfoCombat entries the same way. An exception thrown from
	/// LoadMDAssetTypeInfoCombat partway through the loop escapes unchanged, and the elements
	/// already added are lost with the local collection.
	/// </summary>
	static MDCollection<GameStaticData.EAssetType, MDAssetTypeInfoCombat> LoadMDCollection_2_EAssetType_MDAssetTypeInfoCombat(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.EAssetType, MDAssetTypeInfoCombat>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EAssetType, MDAssetTypeInfoCombat> variable = new MDCollection<GameStaticData.EAssetType, MDAssetTypeInfoCombat>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDAssetTypeInfoCombat currentElement = LoadMDAssetTypeInfoCombat(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Collects MDBaseGroundSceneParameter values. The loop index i is used only for counting, so
	/// element order in the collection follows stream order.
	/// </summary>
	static MDCollection<GameStaticData.EBaseGroundType, MDBaseGroundSceneParameter> LoadMDCollection_2_EBaseGroundType_MDBaseGroundSceneParameter(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.EBaseGroundType, MDBaseGroundSceneParameter>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EBaseGroundType, MDBaseGroundSceneParameter> variable = new MDCollection<GameStaticData.EBaseGroundType, MDBaseGroundSceneParameter>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDBaseGroundSceneParameter currentElement = LoadMDBaseGroundSceneParameter(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Reads MDBaseGroundVisuals entries keyed by EBaseGroundType. On the shared path the cast is
	/// to this exact closed generic type, so a references entry holding a collection with another
	/// element type fails with InvalidCastException.
	/// </summary>
	static MDCollection<GameStaticData.EBaseGroundType, MDBaseGroundVisuals> LoadMDCollection_2_EBaseGroundType_MDBaseGroundVisuals(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.EBaseGroundType, MDBaseGroundVisuals>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EBaseGroundType, MDBaseGroundVisuals> variable = new MDCollection<GameStaticData.EBaseGroundType, MDBaseGroundVisuals>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDBaseGroundVisuals currentElement = LoadMDBaseGroundVisuals(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Decodes MDBuildingEffectPaths entries keyed by EBuildingShape. With tag 2 and count 2, the
	/// stream after the five header bytes must hold two consecutive MDBuildingEffectPaths records
	/// with nothing between them.
	/// </summary>
	static MDCollection<GameStaticData.EBuildingShape, MDBuildingEffectPaths> LoadMDCollection_2_EBuildingShape_MDBuildingEffectPaths(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.EBuildingShape, MDBuildingEffectPaths>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EBuildingShape, MDBuildingEffectPaths> variable = new MDCollection<GameStaticData.EBuildingShape, MDBuildingEffectPaths>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDBuildingEffectPaths currentElement = LoadMDBuildingEffectPaths(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Same layout for MDCombatRuin. A negative count, such as bytes FF FF FF FF for -1, skips the
	/// loop and returns an empty collection.
	/// </summary>
	static MDCollection<GameStaticData.EBuildingShape, MDCombatRuin> LoadMDCollection_2_EBuildingShape_MDCombatRuin(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.EBuildingShape, MDCombatRuin>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EBuildingShape, MDCombatRuin> variable = new MDCollection<GameStaticData.EBuildingShape, MDCombatRuin>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDCombatRuin currentElement = LoadMDCombatRuin(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Loads MDCombatShapeEffects entries. Each element is read in full before Add is called, so
	/// the collection never holds a partly decoded element.
	/// </summary>
	static MDCollection<GameStaticData.EBuildingShape, MDCombatShapeEffects> LoadMDCollection_2_EBuildingShape_MDCombatShapeEffects(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.EBuildingShape, MDCombatShapeEffects>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EBuildingShape, MDCombatShapeEffects> variable = new MDCollection<GameStaticData.EBuildingShape, MDCombatShapeEffects>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDCombatShapeEffects currentElement = LoadMDCombatShapeEffects(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Reads MDUnitEffectPaths values keyed by EBuildingShape, with the same tag, index and count
	/// layout. Only the element loader differs from its neighbours.
	/// </summary>
	static MDCollection<GameStaticData.EBuildingShape, MDUnitEffectPaths> LoadMDCollection_2_EBuildingShape_MDUnitEffectPaths(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.EBuildingShape, MDUnitEffectPaths>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EBuildingShape, MDUnitEffectPaths> variable = new MDCollection<GameStaticData.EBuildingShape, MDUnitEffectPaths>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDUnitEffectPaths currentElement = LoadMDUnitEffectPaths(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Builds the MDFOWBubbleData collection keyed by EFOWBubble. A new collection is created on
	/// each inline read, so two inline occurrences in the stream give two distinct objects even
	/// when their contents are equal.
	/// </summary>
	static MDCollection<GameStaticData.EFOWBubble, MDFOWBubbleData> LoadMDCollection_2_EFOWBubble_MDFOWBubbleData(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.EFOWBubble, MDFOWBubbleData>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EFOWBubble, MDFOWBubbleData> variable = new MDCollection<GameStaticData.EFOWBubble, MDFOWBubbleData>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDFOWBubbleData currentElement = LoadMDFOWBubbleData(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Reads MDFTUEPhaseData entries keyed by EFTUEProgress. The Int32 index on the shared path is
	/// little-endian, so bytes 01 0A 00 00 00 select references[10].
	/// </summary>
	static MDCollection<GameStaticData.EFTUEProgress, MDFTUEPhaseData> LoadMDCollection_2_EFTUEProgress_MDFTUEPhaseData(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.EFTUEProgress, MDFTUEPhaseData>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EFTUEProgress, MDFTUEPhaseData> variable = new MDCollection<GameStaticData.EFTUEProgress, MDFTUEPhaseData>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDFTUEPhaseData currentElement = LoadMDFTUEPhaseData(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Loads MDHotspot elements. The tag and the count are separate fields, so tag 2 with count 4
	/// and tag 9 with count 4 decode to the same four-element collection.
	/// </summary>
	static MDCollection<GameStaticData.EHotspotType, MDHotspot> LoadMDCollection_2_EHotspotType_MDHotspot(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.EHotspotType, MDHotspot>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EHotspotType, MDHotspot> variable = new MDCollection<GameStaticData.EHotspotType, MDHotspot>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDHotspot currentElement = LoadMDHotspot(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Collects MDMeshInfo entries keyed by EMeshState. The element count is read after the tag and
	/// before the first element, which gives a fixed five-byte header on the inline path.
	/// </summary>
	static MDCollection<GameStaticData.EMeshState, MDMeshInfo> LoadMDCollection_2_EMeshState_MDMeshInfo(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.EMeshState, MDMeshInfo>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EMeshState, MDMeshInfo> variable = new MDCollection<GameStaticData.EMeshState, MDMeshInfo>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDMeshInfo currentElement = LoadMDMeshInfo(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Same layout for MDMeshInfoCombat. The reader is shared with the caller, so after return its
	/// position is just past the last element, the index, or the lone tag byte, depending on the
	/// branch taken.
	/// </summary>
	static MDCollection<GameStaticData.EMeshState, MDMeshInfoCombat> LoadMDCollection_2_EMeshState_MDMeshInfoCombat(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.EMeshState, MDMeshInfoCombat>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EMeshState, MDMeshInfoCombat> variable = new MDCollection<GameStaticData.EMeshState, MDMeshInfoCombat>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDMeshInfoCombat currentElement = LoadMDMeshInfoCombat(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Reads MDMissionLine values keyed by EMissionLine. Tag 0 produces null, so callers must check
	/// the result before using the collection.
	/// </summary>
	static MDCollection<GameStaticData.EMissionLine, MDMissionLine> LoadMDCollection_2_EMissionLine_MDMissionLine(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.EMissionLine, MDMissionLine>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EMissionLine, MDMissionLine> variable = new MDCollection<GameStaticData.EMissionLine, MDMissionLine>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDMissionLine currentElement = LoadMDMissionLine(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Builds the MDNewsRoom collection keyed by ENewsroom with the standard layout. Elements are
	/// decoded strictly one after another, because each read starts where the previous one stopped.
	/// </summary>
	static MDCollection<GameStaticData.ENewsroom, MDNewsRoom> LoadMDCollection_2_ENewsroom_MDNewsRoom(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.ENewsroom, MDNewsRoom>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.ENewsroom, MDNewsRoom> variable = new MDCollection<GameStaticData.ENewsroom, MDNewsRoom>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDNewsRoom currentElement = LoadMDNewsRoom(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Loads MDNPCBaseLayout entries keyed by ENPCBaseLayout. With count 1, exactly one
	/// LoadMDNPCBaseLayout call is made, and its result becomes the only element.
	/// </summary>
	static MDCollection<GameStaticData.ENPCBaseLayout, MDNPCBaseLayout> LoadMDCollection_2_ENPCBaseLayout_MDNPCBaseLayout(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.ENPCBaseLayout, MDNPCBaseLayout>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.ENPCBaseLayout, MDNPCBaseLayout> variable = new MDCollection<GameStaticData.ENPCBaseLayout, MDNPCBaseLayout>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDNPCBaseLayout currentElement = LoadMDNPCBaseLayout(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Reads MDNPCBaseTypeData entries keyed by ENPCBaseType. As in the neighbouring loaders, only
	/// tag 1 touches the references array.
	/// </summary>
	static MDCollection<GameStaticData.ENPCBaseType, MDNPCBaseTypeData> LoadMDCollection_2_ENPCBaseType_MDNPCBaseTypeData(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.ENPCBaseType, MDNPCBaseTypeData>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.ENPCBaseType, MDNPCBaseTypeData> variable = new MDCollection<GameStaticData.ENPCBaseType, MDNPCBaseTypeData>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDNPCBaseTypeData currentElement = LoadMDNPCBaseTypeData(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Decodes MDNPCLevelDataUnitVariation elements keyed by ENPCCampUnitVariation. The element
	/// type name differs from the key type name, so the loader called is
	/// LoadMDNPCLevelDataUnitVariation, not one named after the key.
	/// </summary>
	static MDCollection<GameStaticData.ENPCCampUnitVariation, MDNPCLevelDataUnitVariation> LoadMDCollection_2_ENPCCampUnitVariation_MDNPCLevelDataUnitVariation(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.ENPCCampUnitVariation, MDNPCLevelDataUnitVariation>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.ENPCCampUnitVariation, MDNPCLevelDataUnitVariation> variable = new MDCollection<GameStaticData.ENPCCampUnitVariation, MDNPCLevelDataUnitVariation>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDNPCLevelDataUnitVariation currentElement = LoadMDNPCLevelDataUnitVariation(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Loads MDFTUEPhaseCampData keyed by EPersonalCampID. With tag 1 no element loader runs at
	/// all, so the work in LoadMDFTUEPhaseCampData happens only for inline data.
	/// </summary>
	static MDCollection<GameStaticData.EPersonalCampID, MDFTUEPhaseCampData> LoadMDCollection_2_EPersonalCampID_MDFTUEPhaseCampData(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.EPersonalCampID, MDFTUEPhaseCampData>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EPersonalCampID, MDFTUEPhaseCampData> variable = new MDCollection<GameStaticData.EPersonalCampID, MDFTUEPhaseCampData>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDFTUEPhaseCampData currentElement = LoadMDFTUEPhaseCampData(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Collects MDPointOfInterestTypeData entries keyed by EPointOfInterestType. For tag 3 and
	/// count 2 it reads the tag, then the count, then two full records, adding each one as soon as
	/// it is decoded.
	/// </summary>
	static MDCollection<GameStaticData.EPointOfInterestType, MDPointOfInterestTypeData> LoadMDCollection_2_EPointOfInterestType_MDPointOfInterestTypeData(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.EPointOfInterestType, MDPointOfInterestTypeData>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EPointOfInterestType, MDPointOfInterestTypeData> variable = new MDCollection<GameStaticData.EPointOfInterestType, MDPointOfInterestTypeData>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDPointOfInterestTypeData currentElement = LoadMDPointOfInterestTypeData(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Unlike the plain loaders, each element here is preceded by a type-name string that picks the
	/// concrete subtype loader. When Frontend.Version.UseOldVersion is true, the legacy loader
	/// takes over before any byte is read, so it starts at the same stream position this method
	/// would have used.
	/// </summary>
	static MDCollection<GameStaticData.ERegionObjectType, MDRegionObject> LoadMDCollection_2_ERegionObjectType_MDRegionObject(BinaryReader reader, object[] references)
    {
        if (Frontend.Version.UseOldVersion)
		    return LoadOldMDCollection_2_ERegionObjectType_MDRegionObject(reader, references);
		
		// From here the layout matches the other loaders: 0 means null, 1 means a shared index,
		// and anything else means an inline list.
		byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.ERegionObjectType, MDRegionObject>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.ERegionObjectType, MDRegionObject> variable = new MDCollection<GameStaticData.ERegionObjectType, MDRegionObject>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDRegionObject currentElement = null;
                // BinaryReader.ReadString reads a length-prefixed string. The name must match one
                // of the full type names below exactly, including the GameStaticData. prefix and
                // letter case.
                string currentElementClassName = reader.ReadString();
                switch(currentElementClassName)
                {
                    // Each case calls the loader for that subtype, which reads that subtype's
                    // record, and the result is stored as MDRegionObject.
                    case "GameStaticData.MDRegionObjectNuke":
                        currentElement = LoadMDRegionObjectNuke(reader, references);
                        break;
                    case "GameStaticData.MDRegionObjectBlocker":
                        currentElement = LoadMDRegionObjectBlocker(reader, references);
                        break;
                    case "GameStaticData.MDRegionObjectBase":
                        currentElement = LoadMDRegionObjectBase(reader, references);
                        break;
                    case "GameStaticData.MDRegionObjectRuin":
                        currentElement = LoadMDRegionObjectRuin(reader, references);
                        break;
                    default:
                        // An unrecognized name throws a plain Exception with no message. The
                        // partly filled collection is dropped, and the reader is left just past
                        // the name string, so the load cannot resume from here.
                        throw new Exception();
                }
                // currentElement stays null here only if the chosen subtype loader returned null,
                // because the default case never reaches this Add.
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Reads MDRegionPlaceholder entries keyed by ERegionPlaceholderType. Unlike the region-object
	/// loader, these elements carry no type-name prefix and are decoded only by
	/// LoadMDRegionPlaceholder.
	/// </summary>
	static MDCollection<GameStaticData.ERegionPlaceholderType, MDRegionPlaceholder> LoadMDCollection_2_ERegionPlaceholderType_MDRegionPlaceholder(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.ERegionPlaceholderType, MDRegionPlaceholder>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.ERegionPlaceholderType, MDRegionPlaceholder> variable = new MDCollection<GameStaticData.ERegionPlaceholderType, MDRegionPlaceholder>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDRegionPlaceholder currentElement = LoadMDRegionPlaceholder(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Loads MDPlayerTechLevelResourceRecoveryValue entries keyed by EResourceType. Several loaders
	/// here share the EResourceType key with different element types, and the cast on the shared
	/// path keeps them apart.
	/// </summary>
	static MDCollection<GameStaticData.EResourceType, MDPlayerTechLevelResourceRecoveryValue> LoadMDCollection_2_EResourceType_MDPlayerTechLevelResourceRecoveryValue(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.EResourceType, MDPlayerTechLevelResourceRecoveryValue>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EResourceType, MDPlayerTechLevelResourceRecoveryValue> variable = new MDCollection<GameStaticData.EResourceType, MDPlayerTechLevelResourceRecoveryValue>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDPlayerTechLevelResourceRecoveryValue currentElement = LoadMDPlayerTechLevelResourceRecoveryValue(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Reads MDResourceAmount values. Tag 0 and a stream holding tag 2 with count 0 both stop after
	/// the header, but only the first returns null.
	/// </summary>
	static MDCollection<GameStaticData.EResourceType, MDResourceAmount> LoadMDCollection_2_EResourceType_MDResourceAmount(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.EResourceType, MDResourceAmount>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EResourceType, MDResourceAmount> variable = new MDCollection<GameStaticData.EResourceType, MDResourceAmount>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDResourceAmount currentElement = LoadMDResourceAmount(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Decodes MDResourceRecoverDiamondCost entries. The loop bound is the count captured before
	/// the loop, so Add cannot change how many elements are read.
	/// </summary>
	static MDCollection<GameStaticData.EResourceType, MDResourceRecoverDiamondCost> LoadMDCollection_2_EResourceType_MDResourceRecoverDiamondCost(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.EResourceType, MDResourceRecoverDiamondCost>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EResourceType, MDResourceRecoverDiamondCost> variable = new MDCollection<GameStaticData.EResourceType, MDResourceRecoverDiamondCost>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDResourceRecoverDiamondCost currentElement = LoadMDResourceRecoverDiamondCost(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Builds the MDResourceType collection keyed by EResourceType. Like the other plain loaders it
	/// has no version check, so Frontend.Version.UseOldVersion does not change this layout.
	/// </summary>
	static MDCollection<GameStaticData.EResourceType, MDResourceType> LoadMDCollection_2_EResourceType_MDResourceType(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.EResourceType, MDResourceType>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EResourceType, MDResourceType> variable = new MDCollection<GameStaticData.EResourceType, MDResourceType>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDResourceType currentElement = LoadMDResourceType(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Reads MDScanSetting entries keyed by EScanSetting. The method consumes 1 byte for tag 0, 5
	/// bytes for tag 1, and 5 bytes plus the elements for any other tag.
	/// </summary>
	static MDCollection<GameStaticData.EScanSetting, MDScanSetting> LoadMDCollection_2_EScanSetting_MDScanSetting(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.EScanSetting, MDScanSetting>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.EScanSetting, MDScanSetting> variable = new MDCollection<GameStaticData.EScanSetting, MDScanSetting>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDScanSetting currentElement = LoadMDScanSetting(reader, references);
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Elements carry a type-name prefix, as in the region-object loader, but only one subtype name
	/// is accepted, so each element in the stream must be named GameStaticData.MDSuperWeaponNuke.
	/// There is no legacy-version branch here, so the same layout is read whatever
	/// Frontend.Version.UseOldVersion says.
	/// </summary>
	static MDCollection<GameStaticData.ESuperWeaponType, MDSuperWeapon> LoadMDCollection_2_ESuperWeaponType_MDSuperWeapon(BinaryReader reader, object[] references)
    {
        byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            return (MDCollection<GameStaticData.ESuperWeaponType, MDSuperWeapon>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.ESuperWeaponType, MDSuperWeapon> variable = new MDCollection<GameStaticData.ESuperWeaponType, MDSuperWeapon>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDSuperWeapon currentElement = null;
                // The name is read for every element, even though only one subtype exists, so the
                // stream must still carry the string before each record.
                string currentElementClassName = reader.ReadString();
                switch(currentElementClassName)
                {
                case "GameStaticData.MDSuperWeaponNuke":
                    currentElement = LoadMDSuperWeaponNuke(reader, references);
                    break;
                default:
                    // Any other name aborts the whole read with an Exception that has no message.
                    throw new Exception();
                
                }
                variable.Add(currentElement);
            }
            return variable;
        }
    }


	/// <summary>
	/// Reads tactical weapons, each preceded by a type-name string naming one of three subtypes. As
	/// in the region-object loader, the legacy-version check comes first, so the tag byte is read
	/// only on the current-format path.
	/// </summary>
	static MDCollection<GameStaticData.ETacticalWeapon, MDTacticalWeapon> LoadMDCollection_2_ETacticalWeapon_MDTacticalWeapon(BinaryReader reader, object[] references)
    {
        if (Frontend.Version.UseOldVersion)
		    return LoadOldMDCollection_2_ETacticalWeapon_MDTacticalWeapon(reader, references);
		
		byte uninitialized = reader.ReadByte();
        switch(uninitialized)
        {
        case 0:
            return null;
        case 1:
            // A shared hit returns before any type name is read; names appear only inside inline
            // data.
            return (MDCollection<GameStaticData.ETacticalWeapon, MDTacticalWeapon>) references[reader.ReadInt32()];
        default:
            MDCollection<GameStaticData.ETacticalWeapon, MDTacticalWeapon> variable = new MDCollection<GameStaticData.ETacticalWeapon, MDTacticalWeapon>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                MDTacticalWeapon currentElement = null;
                // For an inline list of two weapons the stream holds the tag, count 2, then name,
                // record, name, record. The name is consumed here, before the matching subtype
                // loader reads the record.
                string currentElementClassName = reader.ReadString();
                switch(currentElementClassName)
                {
                    case "GameStaticData.MDTacticalWeaponDisable":
                        currentElement = LoadMDTacticalWeaponDisable(reader, references);
                        break;
                    case "GameStaticData.MDTacticalWeaponHeal":
                        currentElement = LoadMDTacticalWeaponHeal(reader, references);
                        break;
                    case "GameStaticData.MDTacticalWeaponDamage":
                        currentElement = LoadMDTacticalWeaponDamage(reader, references);
                        break;
                    default:
                        // A name outside the three listed aborts the read with a message-less
                        // Exception and leaves the reader just past that name.
                        throw new Exception();
                }
                // Disable, heal and damage subtypes are all stored together in one collection as
                // MDTacticalWeapon.
                variable.Add(currentElement);
            }
            return variable;
        }
    }
}
