using System;
using System.IO;

using SyraLin.Math.Base;
using SyraLin.Storage;

namespace SyraLin.Draw.FX
{
    /// <summary>
    /// This class stores effectset data.
    /// </summary>
    public class EffectSetData
    {
        /// <summary>
        /// The playback mode to use when spawning effects.
        /// </summary>
        public enum EPlaybackMode
        {
            /// <summary>
            /// Start all effects looped.
            /// </summary>
            Looped,
            /// <summary>
            /// Spawn an effect at every locator at an interval.
            /// </summary>
            All,
            /// <summary>
            /// Spawn an effect at every locator in sequential order.
            /// </summary>
            Sequential,
            /// <summary>
            /// Spawn the effects at the locators in random order.
            /// </summary>
            Random
        }
        /// <summary>
        /// This class describes an effect locator in the <see cref="EffectSetData"/> class.
        /// </summary>
        public class EffectLocator
        {
            /// <summary>
            /// The unique hash key of the locator.
            /// </summary>
            public uint m_iLocatorHash;

            /// <summary>
            /// The sort order the of locator.
            /// </summary>
            public int m_iSortOrder;
        }

        /// <summary>
        /// This class describes an effect instance in the <see cref="EffectSetData"/> class.
        /// </summary>
        public class EffectInstance
        {
            /// <summary>
            /// The path to the *.ffxm file of this effect.
            /// </summary>
            public string m_sEffectPath;

            /// <summary>
            /// The unique hash key of the effect which is to execute.
            /// </summary>
            public uint m_iEffectPhaseHash;

            /// <summary>
            /// The playback mode to use when spawning effects.
            /// </summary>
            public EffectSetData.EPlaybackMode m_ePlaybackMode;

            /// <summary>
            /// The lower start time limit to spawn effects.
            /// </summary>
            public int m_iStartTimeMin;

            /// <summary>
            /// The upper start time limit to spawn effects.
            /// </summary>
            public int m_iStartTimeMax;

            /// <summary>
            /// The lower interval time limit to spawn effects.
            /// </summary>
            public int m_iIntervalTimeMin;

            /// <summary>
            /// The upper interval time limit to spawn effects.
            /// </summary>
            public int m_iIntervalTimeMax;

            /// <summary>
            /// Determines if the effect should start immediately.
            /// </summary>
            public bool m_bStartImmediately;

            /// <summary>
            /// The list of effect locators.
            /// </summary>
            public EffectLocator[] m_aLocators;
        }

        /// <summary>
        /// The list of available effects.
        /// </summary>
        public EffectInstance[] m_aEffectInstances;


        /// <summary>
        /// Initializes a new instance of the <see cref="EffectSetData"/> class.
        /// </summary>
        /// <param name="_sBasePath">The base path to use when normalizing effect paths.</param>
        /// <param name="_reader">The binary reader to read from.</param>
        public EffectSetData(string _sBasePath, BinaryReader _reader)
        {
            // read file attributes
            _reader.ReadInt32();
            // The header holds four 32-bit integers; only the version and the effect count are
            // used, the other two are read just to skip them.
            int iFileVersion = _reader.ReadInt32();
            _reader.ReadInt32();
            // A negative count makes the array allocation throw; zero gives an empty set.
            int iNumEffects = _reader.ReadInt32();

            // Array length follows the stored count, so a truncated file ends with an
            // end-of-stream exception rather than a short array.
            m_aEffectInstances = new EffectInstance[iNumEffects];
            for (int effect = 0; effect < iNumEffects; ++effect)
            {
                EffectInstance effectinstance = new EffectInstance();

                // The path is read before the optional phase hash because that is the order in the
                // file for every version.
                string sEffectPath = _reader.ReadString();

                // for file version >= 2 read phase
                if (iFileVersion >= 2)
                {
                    // Version 2 and later store the phase hash right after the path; older files
                    // fall back to the hash of the "Prepare" phase.
                    effectinstance.m_iEffectPhaseHash = _reader.ReadUInt32();
                } else
                {
                    // use default
                    effectinstance.m_iEffectPhaseHash = Crc32.FromString("Prepare");
                }

                // The stored path is relative, so it is joined to the set's base path and
                // normalized.
                effectinstance.m_sEffectPath = Manager.Normalize(_sBasePath + sEffectPath);
                // The mode is cast without a check; values outside the enum are rejected later
                // when players are created.
                effectinstance.m_ePlaybackMode = (EPlaybackMode)_reader.ReadInt32();

                // Times are stored in milliseconds; the players divide by 1000 to get seconds.
                effectinstance.m_iStartTimeMin = _reader.ReadInt32();
                effectinstance.m_iStartTimeMax = _reader.ReadInt32();
                effectinstance.m_iIntervalTimeMin = _reader.ReadInt32();
                effectinstance.m_iIntervalTimeMax = _reader.ReadInt32();

                // A single byte, as BinaryReader.ReadBoolean reads it.
                effectinstance.m_bStartImmediately = _reader.ReadBoolean();

                int numLocators = _reader.ReadInt32();
                // Locators are kept in file order here; sorting by sort order happens in the
                // multi-locator players.
                effectinstance.m_aLocators = new EffectLocator[numLocators];
                for (int Locator = 0; Locator < numLocators; ++Locator)
                {
                    EffectLocator Loc = new EffectLocator();
                    Loc.m_iLocatorHash = _reader.ReadUInt32();
                    // Each locator record is a 32-bit hash followed by a 32-bit sort order.
                    Loc.m_iSortOrder = _reader.ReadInt32();

                    effectinstance.m_aLocators[Locator] = Loc;
                }

                // Stored only after all locators are read, so an exception never leaves a
                // half-filled instance in the array.
                m_aEffectInstances[effect] = effectinstance;
            }
        }
    }
}
