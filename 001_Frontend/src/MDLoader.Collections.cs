/*
 * Rebuilds static game data objects from a binary stream, with one loader per type that reads
 * fields in the exact order the writer stored them. Every loader starts with a tag byte. A 0
 * yields null, a 1 reads an Int32 index and returns the object already held in the shared
 * references array, and any other value means the object's fields follow inline. Collection
 * loaders read an Int32 count and then call the matching element loader that many times. Records
 * therefore nest into the loaders they name, and one BinaryReader position advances through all of
 * them. None of these methods adds anything to references; they only index into it.
 */
using System;
using System.IO;

public static partial class MDLoader {
    /// <summary>
    /// Reads one building level record. The inline branch takes two Int32 times, the build
    /// requirements, the upgrade requirements, the Id and an optional IdString, in that order. Id
    /// comes after the two nested collections, so any miscount inside them shifts every later read
    /// and Id is taken from the wrong bytes.
    /// </summary>
    static GameStaticData.MDBuildingLevelInfromation LoadMDBuildingLevelInfromation ( System.IO.BinaryReader reader, Object [] references ) {
        // The tag byte is consumed before anything else. Values 2 to 255 all fall to the default
        // branch, so only 0 and 1 carry special meaning.
        switch ( reader.ReadByte() ) {
        case 0: return null;
        // Returns the existing instance, not a copy, so every field loaded through the same index
        // shares one object. An index outside the array throws IndexOutOfRangeException, an entry
        // of another type throws InvalidCastException, and a null entry simply yields null.
        case 1: return ( GameStaticData.MDBuildingLevelInfromation )references [ reader.ReadInt32() ];
        default:
            // The new object is created before its fields are read, and this method does not store
            // it in references.
            GameStaticData.MDBuildingLevelInfromation value = new GameStaticData.MDBuildingLevelInfromation();
            // Each ReadInt32 takes 4 little-endian bytes, so a time of 3600 is stored as 10 0E 00 00.
            value.BuildTimeSeconds = reader.ReadInt32();
            value.UpgradeTimeSeconds = reader.ReadInt32();
            // Build requirements are read before upgrade requirements. Swapping these two calls
            // would put each collection in the other field without raising any error.
            value.BuildResourceRequirements = LoadMDCollection_2_EResourceType_MDResourceAmount( reader, references );
            value.UpgradeResourceRequirements = LoadMDCollection_2_EResourceType_MDResourceAmount( reader, references );
            value.Id = reader.ReadInt32();
            // A presence byte guards the string: 0 leaves IdString null and consumes nothing more,
            // and any other value is followed by a length-prefixed string. With a UTF-8 reader, a
            // two-character ASCII id takes 1 + 1 + 2 = 4 bytes.
            value.IdString = reader.ReadByte() == 0 ? null : reader.ReadString();
            return value;
        }
    }

    /// <summary>
    /// An inline requirement has a fixed size: the tag byte, Level, Amount and a one-byte Id, so 1
    /// + 4 + 4 + 1 = 10 bytes per record.
    /// </summary>
    static GameStaticData.MDBuildingRequirement LoadMDBuildingRequirement ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDBuildingRequirement )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDBuildingRequirement value = new GameStaticData.MDBuildingRequirement();
            value.Level = reader.ReadInt32();
            value.Amount = reader.ReadInt32();
            // Id is stored as a single byte and cast to EAspectType without a range check. An
            // aspect value above 255 cannot round-trip, and an unknown byte becomes an undefined
            // enum value instead of an error.
            value.Id = ( GameStaticData.EAspectType )reader.ReadByte();
            return value;
        }
    }

    /// <summary>
    /// Reads five optional strings, then UIOrder, then the asset set list. Each string has its own
    /// presence byte, so a record whose strings are all null still spends five bytes on them.
    /// </summary>
    static GameStaticData.MDBuildingVisuals LoadMDBuildingVisuals ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDBuildingVisuals )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDBuildingVisuals value = new GameStaticData.MDBuildingVisuals();
            value.DisplayName = reader.ReadByte() == 0 ? null : reader.ReadString();
            value.DescriptionShort = reader.ReadByte() == 0 ? null : reader.ReadString();
            value.Description = reader.ReadByte() == 0 ? null : reader.ReadString();
            value.Icon = reader.ReadByte() == 0 ? null : reader.ReadString();
            value.IconDisabled = reader.ReadByte() == 0 ? null : reader.ReadString();
            value.UIOrder = reader.ReadInt32();
            // The asset sets are read last, so where the stream stands after this method returns
            // depends on that list loader consuming exactly its own bytes.
            value.AssetSets = LoadList_1_MDLevelAssetReferenceArray( reader, references );
            return value;
        }
    }

    /// <summary>
    /// Reads four optional strings in a fixed order: Locale, ShortName, EnglishName, NativeName.
    /// They share one layout, so a writer that swapped two of them would produce swapped fields,
    /// not a read failure.
    /// </summary>
    static GameStaticData.MDClientLanguage LoadMDClientLanguage ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDClientLanguage )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDClientLanguage value = new GameStaticData.MDClientLanguage();
            value.Locale = reader.ReadByte() == 0 ? null : reader.ReadString();
            value.ShortName = reader.ReadByte() == 0 ? null : reader.ReadString();
            value.EnglishName = reader.ReadByte() == 0 ? null : reader.ReadString();
            value.NativeName = reader.ReadByte() == 0 ? null : reader.ReadString();
            return value;
        }
    }

    /// <summary>
    /// Every collection loader below has this shape: the tag, an Int32 count, then that many
    /// element records, each beginning with its own tag. For example, tag 02, count 03 00 00 00 and
    /// three single 00 bytes give a collection holding three nulls.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDBaseArea > LoadMDCollection_1_MDBaseArea ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDBaseArea > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDBaseArea > value = new GameStaticData.MDCollection< GameStaticData.MDBaseArea >();
            // A count of 0 gives an empty but non-null collection, unlike tag 0. A negative count
            // skips the loop and also yields an empty collection. A count larger than the
            // remaining data ends in EndOfStreamException partway through.
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDBaseArea( reader, references );
                // Items are added in stream order, including nulls from element tag 0, so element
                // order matches the writer's order.
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// The collection is only returned after its loop finishes and is never put into references
    /// here. An element that refers to this collection by index therefore gets whatever references
    /// already held.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDBossTableData > LoadMDCollection_1_MDBossTableData ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDBossTableData > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDBossTableData > value = new GameStaticData.MDCollection< GameStaticData.MDBossTableData >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDBossTableData( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// Each element is a full nested record, so this loop can recurse through many loaders. A
    /// layout error in one building misaligns every later building and everything read after the
    /// collection.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDBuilding > LoadMDCollection_1_MDBuilding ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDBuilding > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDBuilding > value = new GameStaticData.MDCollection< GameStaticData.MDBuilding >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDBuilding( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// An inline read builds a fresh collection each time, while tag 1 hands back a shared one.
    /// Mutating a collection that arrived by reference can therefore affect its other owners.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDBuildingLevelData > LoadMDCollection_1_MDBuildingLevelData ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDBuildingLevelData > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDBuildingLevelData > value = new GameStaticData.MDCollection< GameStaticData.MDBuildingLevelData >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDBuildingLevelData( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// Elements go through LoadMDBuildingLevelInformationSet, a different loader from
    /// LoadMDBuildingLevelInfromation. Using the wrong one of the two would misread the stream.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDBuildingLevelInformationSet > LoadMDCollection_1_MDBuildingLevelInformationSet ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDBuildingLevelInformationSet > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDBuildingLevelInformationSet > value = new GameStaticData.MDCollection< GameStaticData.MDBuildingLevelInformationSet >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDBuildingLevelInformationSet( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// Elements are read by the loader at the top of this file. An inline element here costs its
    /// tag byte, two Int32 times, both requirement collections, the Id and the optional IdString.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDBuildingLevelInfromation > LoadMDCollection_1_MDBuildingLevelInfromation ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDBuildingLevelInfromation > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDBuildingLevelInfromation > value = new GameStaticData.MDCollection< GameStaticData.MDBuildingLevelInfromation >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDBuildingLevelInfromation( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// The tag check comes first, so a null collection costs one byte and an empty inline one costs
    /// five: the tag plus a zero count.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDCounterAttackArmySetupItem > LoadMDCollection_1_MDCounterAttackArmySetupItem ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDCounterAttackArmySetupItem > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDCounterAttackArmySetupItem > value = new GameStaticData.MDCollection< GameStaticData.MDCounterAttackArmySetupItem >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDCounterAttackArmySetupItem( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// A referenced collection (tag 1) always costs five bytes, the tag plus the Int32 index,
    /// however many items the target holds.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDDecorationObject > LoadMDCollection_1_MDDecorationObject ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDDecorationObject > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDDecorationObject > value = new GameStaticData.MDCollection< GameStaticData.MDDecorationObject >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDDecorationObject( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// The loop variable is only a counter and never indexes the result, so an item's position
    /// comes solely from the order of Add calls.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDInstructionText > LoadMDCollection_1_MDInstructionText ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDInstructionText > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDInstructionText > value = new GameStaticData.MDCollection< GameStaticData.MDInstructionText >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDInstructionText( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// count is a signed Int32, so the bytes FF FF FF FF read as -1 and produce an empty collection
    /// rather than a long loop.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDItem > LoadMDCollection_1_MDItem ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDItem > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDItem > value = new GameStaticData.MDCollection< GameStaticData.MDItem >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDItem( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// An exception from an element loader propagates out of this method. The partly filled
    /// collection is dropped, since it is only returned after the loop completes.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDItemAdditionalBuilder > LoadMDCollection_1_MDItemAdditionalBuilder ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDItemAdditionalBuilder > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDItemAdditionalBuilder > value = new GameStaticData.MDCollection< GameStaticData.MDItemAdditionalBuilder >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDItemAdditionalBuilder( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// The size of an inline mission collection is 1 + 4 header bytes plus the bytes of every
    /// mission record, so skipping it requires decoding each element.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDMission > LoadMDCollection_1_MDMission ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDMission > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDMission > value = new GameStaticData.MDCollection< GameStaticData.MDMission >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDMission( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// Elements are mission level records decoded by their own loader. The outer collection tag and
    /// each element tag are separate bytes.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDMissionLevelInformation > LoadMDCollection_1_MDMissionLevelInformation ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDMissionLevelInformation > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDMissionLevelInformation > value = new GameStaticData.MDCollection< GameStaticData.MDMissionLevelInformation >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDMissionLevelInformation( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// The news clip collection and the news clip text collection below use different element
    /// loaders. Their streams are not interchangeable even when their counts agree.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDNewsClip > LoadMDCollection_1_MDNewsClip ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDNewsClip > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDNewsClip > value = new GameStaticData.MDCollection< GameStaticData.MDNewsClip >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDNewsClip( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    static GameStaticData.MDCollection< GameStaticData.MDNewsClipText > LoadMDCollection_1_MDNewsClipText ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDNewsClipText > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDNewsClipText > value = new GameStaticData.MDCollection< GameStaticData.MDNewsClipText >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDNewsClipText( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// NPC level elements are read one after another from the same reader. A short element leaves
    /// the next element's tag to be taken from the wrong byte.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDNPCLevelData > LoadMDCollection_1_MDNPCLevelData ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDNPCLevelData > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDNPCLevelData > value = new GameStaticData.MDCollection< GameStaticData.MDNPCLevelData >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDNPCLevelData( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// Tech levels are stored in the order the writer emitted them. No sorting or deduplication
    /// happens here, so a repeated element is added twice.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDPlayerTechLevel > LoadMDCollection_1_MDPlayerTechLevel ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDPlayerTechLevel > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDPlayerTechLevel > value = new GameStaticData.MDCollection< GameStaticData.MDPlayerTechLevel >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDPlayerTechLevel( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// Points of interest and their admin records, in the next method, each have their own element
    /// loader and layout.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDPointOfInterest > LoadMDCollection_1_MDPointOfInterest ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDPointOfInterest > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDPointOfInterest > value = new GameStaticData.MDCollection< GameStaticData.MDPointOfInterest >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDPointOfInterest( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    static GameStaticData.MDCollection< GameStaticData.MDPointOfInterestAdmin > LoadMDCollection_1_MDPointOfInterestAdmin ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDPointOfInterestAdmin > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDPointOfInterestAdmin > value = new GameStaticData.MDCollection< GameStaticData.MDPointOfInterestAdmin >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDPointOfInterestAdmin( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// Storage items are decoded one by one. A null element (tag 0) costs a single byte and is
    /// still added to the collection.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDResourceBuildingStorageItem > LoadMDCollection_1_MDResourceBuildingStorageItem ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDResourceBuildingStorageItem > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDResourceBuildingStorageItem > value = new GameStaticData.MDCollection< GameStaticData.MDResourceBuildingStorageItem >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDResourceBuildingStorageItem( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// Scan setting levels follow the shared collection layout, with the element loader chosen by
    /// the generic argument.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDScanSettingLevelInformation > LoadMDCollection_1_MDScanSettingLevelInformation ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDScanSettingLevelInformation > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDScanSettingLevelInformation > value = new GameStaticData.MDCollection< GameStaticData.MDScanSettingLevelInformation >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDScanSettingLevelInformation( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// Story events are loaded in stream order. Any references a story event makes by index resolve
    /// against the same references array passed down here.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDStoryEvent > LoadMDCollection_1_MDStoryEvent ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDStoryEvent > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDStoryEvent > value = new GameStaticData.MDCollection< GameStaticData.MDStoryEvent >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDStoryEvent( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// Production time elements each begin with their own tag, so the collection can mix inline,
    /// referenced and null entries.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDSuperWeaponProductionTime > LoadMDCollection_1_MDSuperWeaponProductionTime ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDSuperWeaponProductionTime > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDSuperWeaponProductionTime > value = new GameStaticData.MDCollection< GameStaticData.MDSuperWeaponProductionTime >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDSuperWeaponProductionTime( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// The three tactical weapon collections differ only in their element loader: level data, level
    /// information and information set each have their own record layout.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDTacticalWeaponLevelData > LoadMDCollection_1_MDTacticalWeaponLevelData ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDTacticalWeaponLevelData > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDTacticalWeaponLevelData > value = new GameStaticData.MDCollection< GameStaticData.MDTacticalWeaponLevelData >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDTacticalWeaponLevelData( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    static GameStaticData.MDCollection< GameStaticData.MDTacticalWeaponLevelInformation > LoadMDCollection_1_MDTacticalWeaponLevelInformation ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDTacticalWeaponLevelInformation > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDTacticalWeaponLevelInformation > value = new GameStaticData.MDCollection< GameStaticData.MDTacticalWeaponLevelInformation >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDTacticalWeaponLevelInformation( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    static GameStaticData.MDCollection< GameStaticData.MDTacticalWeaponLevelInformationSet > LoadMDCollection_1_MDTacticalWeaponLevelInformationSet ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDTacticalWeaponLevelInformationSet > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDTacticalWeaponLevelInformationSet > value = new GameStaticData.MDCollection< GameStaticData.MDTacticalWeaponLevelInformationSet >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDTacticalWeaponLevelInformationSet( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// Blocking definitions follow the same count-then-elements layout. A count that overstates the
    /// data ends in EndOfStreamException.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDUnitBlockingDefinition > LoadMDCollection_1_MDUnitBlockingDefinition ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDUnitBlockingDefinition > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDUnitBlockingDefinition > value = new GameStaticData.MDCollection< GameStaticData.MDUnitBlockingDefinition >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDUnitBlockingDefinition( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// The three unit level collections mirror the tactical weapon ones, with a separate element
    /// loader for data, information and information set.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDUnitLevelData > LoadMDCollection_1_MDUnitLevelData ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDUnitLevelData > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDUnitLevelData > value = new GameStaticData.MDCollection< GameStaticData.MDUnitLevelData >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDUnitLevelData( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    static GameStaticData.MDCollection< GameStaticData.MDUnitLevelInformation > LoadMDCollection_1_MDUnitLevelInformation ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDUnitLevelInformation > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDUnitLevelInformation > value = new GameStaticData.MDCollection< GameStaticData.MDUnitLevelInformation >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDUnitLevelInformation( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    static GameStaticData.MDCollection< GameStaticData.MDUnitLevelInformationSet > LoadMDCollection_1_MDUnitLevelInformationSet ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDUnitLevelInformationSet > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDUnitLevelInformationSet > value = new GameStaticData.MDCollection< GameStaticData.MDUnitLevelInformationSet >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDUnitLevelInformationSet( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// Damage level elements are decoded with the same reader position and references array as the
    /// outer collection.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.MDUnitTypeDamageLevelData > LoadMDCollection_1_MDUnitTypeDamageLevelData ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.MDUnitTypeDamageLevelData > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.MDUnitTypeDamageLevelData > value = new GameStaticData.MDCollection< GameStaticData.MDUnitTypeDamageLevelData >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDUnitTypeDamageLevelData( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// Elements are read by LoadNewsClipTeaserImageTexture, whose type name lacks the MD prefix the
    /// other element types use.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.NewsClipTeaserImageTexture > LoadMDCollection_1_NewsClipTeaserImageTexture ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.NewsClipTeaserImageTexture > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.NewsClipTeaserImageTexture > value = new GameStaticData.MDCollection< GameStaticData.NewsClipTeaserImageTexture >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadNewsClipTeaserImageTexture( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// The collection has a key type, but only elements are in the stream. No key is read, and each
    /// item is passed to Add on its own.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.EAchievement, GameStaticData.MDAchievement > LoadMDCollection_2_EAchievement_MDAchievement ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.EAchievement, GameStaticData.MDAchievement > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.EAchievement, GameStaticData.MDAchievement > value = new GameStaticData.MDCollection< GameStaticData.EAchievement, GameStaticData.MDAchievement >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDAchievement( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// Guided achievements share the EAchievement key type with the previous collection but use a
    /// different element loader and record layout.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.EAchievement, GameStaticData.MDGuidedAchievement > LoadMDCollection_2_EAchievement_MDGuidedAchievement ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.EAchievement, GameStaticData.MDGuidedAchievement > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.EAchievement, GameStaticData.MDGuidedAchievement > value = new GameStaticData.MDCollection< GameStaticData.EAchievement, GameStaticData.MDGuidedAchievement >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDGuidedAchievement( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// Alliance roles are read as plain elements like the other keyed collections. Two roles with
    /// the same key are both passed to Add.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.EAllianceRole, GameStaticData.MDAllianceRole > LoadMDCollection_2_EAllianceRole_MDAllianceRole ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.EAllianceRole, GameStaticData.MDAllianceRole > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.EAllianceRole, GameStaticData.MDAllianceRole > value = new GameStaticData.MDCollection< GameStaticData.EAllianceRole, GameStaticData.MDAllianceRole >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDAllianceRole( reader, references );
                value.Add( item );
            }
            return value;
        }
    }

    /// <summary>
    /// Aspects are keyed by EAspectType, the enum that LoadMDBuildingRequirement reads from a
    /// single byte for its Id.
    /// </summary>
    static GameStaticData.MDCollection< GameStaticData.EAspectType, GameStaticData.MDAspect > LoadMDCollection_2_EAspectType_MDAspect ( System.IO.BinaryReader reader, Object [] references ) {
        switch ( reader.ReadByte() ) {
        case 0: return null;
        case 1: return ( GameStaticData.MDCollection< GameStaticData.EAspectType, GameStaticData.MDAspect > )references [ reader.ReadInt32() ];
        default:
            GameStaticData.MDCollection< GameStaticData.EAspectType, GameStaticData.MDAspect > value = new GameStaticData.MDCollection< GameStaticData.EAspectType, GameStaticData.MDAspect >();
            var count = reader.ReadInt32();
            for ( int i = 0; i < count; i++ ) {
                var item = LoadMDAspect( reader, references );
                value.Add( item );
            }
            return value;
        }
    }
}
