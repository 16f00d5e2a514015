/*
 * Defines the owner kinds a territory can have and ObjectID, a struct that wraps a long raw id.
 * ObjectID.None has raw id 0, and AotBlockInit and the three VersionChange methods set it back to
 * a new ObjectID(0). AotBlockClear does nothing, and CctorBlocks only increments
 * Frontend.VersionManager.ResetCounter.
 */
using SyraLin.Math;
using GameStaticData;

namespace SimulationShared
{
    public class TerritoryCalculator
    {
        public enum EOwnerType
        {
            None,
            Player,
            Alliance,
            NPC,
            OutsidePlayarea,
            NewbieAreaPresentationHack
        }

        public struct ObjectID
        {
            public long RawId;
            public ObjectID(long _rawId) { RawId = _rawId; }
            /// <summary>
            /// A plain static field rather than readonly, which is what lets AotBlockInit reassign
            /// it.
            /// </summary>
            public static ObjectID None = new ObjectID(0);

            public static void AotBlockClear() { }

            public static void AotBlockInit()
            {
                None = new ObjectID(0);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
            public static void CctorBlocks()
            {
                Frontend.VersionManager.ResetCounter++;
            }

            /// <summary>
            /// Called by Frontend.VersionManager on a build switch: None back to raw id 0.
            /// </summary>
            public static void VersionChangeReset()
            {
                AotBlockInit();
                CctorBlocks();
            }

            public static void VersionChangeRestart()
            {
                AotBlockInit();
            }

            public static void VersionChangeInit()
            {
                AotBlockInit();
            }
        }
    }
}
