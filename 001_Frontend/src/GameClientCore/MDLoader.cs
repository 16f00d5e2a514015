/*
 * Reads lists of polymorphic static-data objects from a binary stream in which every list starts
 * with a marker byte. Marker 0 yields null, marker 1 yields a list already held in the shared
 * references array at the Int32 index that follows, and any other marker starts an inline list. An
 * inline list is an Int32 count followed, for each entry, by a type-name string that picks the
 * matching Load method, which then consumes that entry's fields. Both readers keep the stream
 * order of entries and throw on an unrecognised type name, so the reader must stay aligned with
 * the writer's field order.
 */
using GameStaticData;
using LZ4n;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

    public static partial class MDLoader
    {
        #region Support legacy serialization
        /// <summary>
        /// Loads a list of item effects; each entry is dispatched on its full type name to one of
        /// ten effect loaders, all sharing the same reader and references array.
        /// </summary>
        private static List<MDItemEffectBase> LoadList_1_MDItemEffectBase_Original(BinaryReader reader, Object[] references)
        {
            switch (reader.ReadByte())
            {
                case 0:
                    return null;
                case 1:
                    // Back-reference: the next Int32 indexes an object stored earlier in
                    // references, so that same list instance is returned; the cast throws if that
                    // slot holds another type.
                    return (List<MDItemEffectBase>)references[reader.ReadInt32()];
                default:
                    var list = new List<MDItemEffectBase>();
                    // A count of 0 gives an empty list, which is distinct from the null returned
                    // for marker 0.
                    int iCount = reader.ReadInt32();
                    for (int i = 0; i < iCount; i++)
                    {
                        MDItemEffectBase entry = null;
                        string sType = reader.ReadString();
                        switch (sType)
                        {
                            case "GameStaticData.MDItemEffectUnlockBuilding":
                                entry = LoadMDItemEffectUnlockBuilding(reader, references);
                                break;
                            case "GameStaticData.MDItemEffectSetFTUEProgress":
                                entry = LoadMDItemEffectSetFTUEProgress(reader, references);
                                break;
                            case "GameStaticData.MDItemEffectCombatUnitPlacement":
                                entry = LoadMDItemEffectCombatUnitPlacement(reader, references);
                                break;
                            case "GameStaticData.MDItemEffectCombatTacticalWeaponPlayout":
                                entry = LoadMDItemEffectCombatTacticalWeaponPlayout(reader, references);
                                break;
                            case "GameStaticData.MDItemEffectGrantCommandPoints":
                                entry = LoadMDItemEffectGrantCommandPoints(reader, references);
                                break;
                            case "GameStaticData.MDItemEffectGrantTacticalWeaponPoints":
                                entry = LoadMDItemEffectGrantTacticalWeaponPoints(reader, references);
                                break;
                            case "GameStaticData.MDItemEffectGrantXP":
                                entry = LoadMDItemEffectGrantXP(reader, references);
                                break;
                            case "GameStaticData.MDItemEffectUnlockUnitOffense":
                                entry = LoadMDItemEffectUnlockUnitOffense(reader, references);
                                break;
                            case "GameStaticData.MDItemEffectSpawnItemCamp":
                                entry = LoadMDItemEffectSpawnItemCamp(reader, references);
                                break;
                            case "GameStaticData.MDItemEffectUnlockTacticalWeapon":
                                entry = LoadMDItemEffectUnlockTacticalWeapon(reader, references);
                                break;
                            default:
                                // An unknown type name gives no way to know how many bytes its
                                // entry uses, so reading stops with an exception instead of
                                // skipping it.
                                throw new Exception();
                        }
                        list.Add(entry);
                    }
                    return list;
            }
        }

        /// <summary>
        /// Same marker and dispatch scheme as the item-effect reader, with only two accepted type
        /// names for story modifiers.
        /// </summary>
        private static List<MDStoryModifier> LoadList_1_MDStoryModifier_Original(BinaryReader reader, Object[] references)
        {
            switch (reader.ReadByte())
            {
                case 0:
                    return null;
                case 1:
                    return (List<MDStoryModifier>)references[reader.ReadInt32()];
                default:
                    var list = new List<MDStoryModifier>();
                    int iCount = reader.ReadInt32();
                    for (int i = 0; i < iCount; i++)
                    {
                        MDStoryModifier entry = null;
                        string sType = reader.ReadString();
                        switch (sType)
                        {
                            case "GameStaticData.MDStoryTacticalWeaponModifier":
                                entry = LoadMDStoryTacticalWeaponModifier(reader, references);
                                break;
                            case "GameStaticData.MDStoryUnitModifier":
                                entry = LoadMDStoryUnitModifier(reader, references);
                                break;
                            default:
                                throw new Exception();
                        }
                        list.Add(entry);
                    }
                    return list;
            }
        }
        #endregion
    }
