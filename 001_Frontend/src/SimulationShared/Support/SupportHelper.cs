/*
 * Assigns support defense slots to support buildings in a way that changes over time but can be
 * reproduced from a seed. Simulation steps, shifted by a seed-derived offset, are split into
 * generations one full-shuffle duration long, and each swap window lasts a 24th of that. Each
 * generation has a seeded permutation of 24 positions. GetSlotToIndexMapping starts from the
 * current generation's permutation and applies one swap per elapsed window toward the next
 * generation's, so the mapping drifts one slot at a time. The result and the swap progress are
 * cached and reused while the step stays in the same window.
 */
using GameStaticData;
using SimulationShared.Combat.Math;
using System;
using System.Collections.Generic;

namespace SimulationShared.Support {
    public class SupportHelper {

        bool m_bSupportNoSwap = false;
        long m_iCurrentGeneration = -1;
        long m_iStepOffset;
        long m_iCurrentChangeStep = 0;
        /// <summary>
        /// 999 is above any swap index from 0 to 23, so the next computation restarts from the
        /// generation's base permutation.
        /// </summary>
        int m_iCurrentSwap = 999;
        /// <summary>
        /// Together with m_iCurrentChangeStep at 0, the -1 makes the cache test fail on the first
        /// call and forces a computation.
        /// </summary>
        long m_iNextChangeStep = -1;
        int m_iSeed;
        List<int> m_CurrentMapping = new List<int>(24);
        List<KeyValuePair<int, int>> m_CurrentMappingIndex = new List<KeyValuePair<int, int>>(24);
        List<int> m_CurrentGenerationShuffle = new List<int>(24);
        List<int> m_NextGenerationShuffle = new List<int>(24);
        List<int> m_SwapOrder = new List<int>(24);
        /// <summary>
        /// Entry i is the position given to slot i after m_iCurrentSwap swaps. Once filled from a
        /// base permutation, the swaps keep it a permutation of 0 to 23.
        /// </summary>
        int[] m_CurrentActiveMapping = new int[24];
        BaseTerrain m_DebugTerrain;
        int m_iDebugLevel;

        public SupportHelper(int _iSeed, BaseTerrain _terrain, int _iTerrainLevel) {
            m_iSeed = _iSeed;
            IntRandom Random = new IntRandom((uint)m_iSeed);
            // The offset shifts every step before generations and windows are counted, so each
            // seed can have its own phase.
            m_iStepOffset = Random.Next(MDMain.Instance.Globals.SupportFullShuffleDurationSteps);
            m_DebugTerrain = _terrain;
            m_iDebugLevel = _iTerrainLevel;
            m_bSupportNoSwap = _terrain.IsSupportNoSwap;
        }

        /// <summary>
        /// Calculates a deterministic random mapping for support defense deck slots to support buildings. To be called when building/upgrading/destructing support buildings or calculating attacks.
        /// </summary>
        /// <param name="_iTotalSlots">How many slots</param>
        /// <param name="_iCurrentStep">Current simulation step time</param>
        /// <param name="_mapping">List of building indices (0-23)</param>
        /// <param name="_iNextChangeStep">Next simulation time at which the mapping changes.</param>
        /// <returns>True, if the mapping was recomputed.</returns>
        public bool GetSlotToIndexMapping(int _iTotalSlots, long _iCurrentStep, out List<int> _mapping, out long _iNextChangeStep) {
            // The caller receives the helper's own list, not a copy, and later calls clear and
            // refill it in place.
            _mapping = m_CurrentMapping;
            // With zero or negative slots, the mapping is empty and never changes.
            if (_iTotalSlots <= 0) {
                m_CurrentMapping.Clear();
                _iNextChangeStep = long.MaxValue;
                return false;
            }
            // No-swap terrain gets the fixed identity mapping 0..n-1. It returns false even when
            // the list was just rebuilt for a new slot count.
            if (m_bSupportNoSwap) {
                if (m_CurrentMapping.Count != _iTotalSlots) {
                    m_CurrentMapping.Clear();
                    for (int i = 0; i < _iTotalSlots; ++i)
                        m_CurrentMapping.Add(i);
                }
                _iNextChangeStep = long.MaxValue;
                return false;
            }

            // Early out if current calculated mapping is still valid. Should be the most common case of this function by far.
            if (_iCurrentStep >= m_iCurrentChangeStep && _iCurrentStep < m_iNextChangeStep && m_CurrentMapping.Count == _iTotalSlots) {
                _iNextChangeStep = m_iNextChangeStep;
                return false;
            }

            int iSwap;
            // Besides the generation and the swap index, this call refreshes the cached window
            // m_iCurrentChangeStep..m_iNextChangeStep that the early-out above tests.
            long iGeneration = GetGenerationNumber(_iCurrentStep, out iSwap, out m_iCurrentChangeStep, out m_iNextChangeStep);
            // On a new generation, three things are computed: the base permutation, the next
            // generation's permutation as the swap target, and the order in which slots are
            // swapped. Setting 999 forces a restart below.
            if (iGeneration != m_iCurrentGeneration) {
                m_iCurrentGeneration = iGeneration;
                m_iCurrentSwap = 999;
                ComputeGeneration(m_iCurrentGeneration, m_CurrentGenerationShuffle);
                ComputeGeneration(m_iCurrentGeneration + 1, m_NextGenerationShuffle);
                ComputeGeneration(m_iCurrentGeneration * 32 - m_iCurrentGeneration, m_SwapOrder);
            }

            // Do swaps to get to current state
            if (iSwap < m_iCurrentSwap) {
                m_iCurrentSwap = 0;
                m_CurrentGenerationShuffle.CopyTo(m_CurrentActiveMapping);
            }

            // Each swap gives slot m_SwapOrder[k] its value from the next generation's permutation
            // and moves the displaced value to where that target value sat. This keeps the active
            // array a permutation.
            for (; m_iCurrentSwap < iSwap; m_iCurrentSwap++) {
                int iSlot = m_SwapOrder[m_iCurrentSwap];
                int iNewPosition = m_CurrentActiveMapping[iSlot];
                // Both reads happen before either write. After writing, IndexOf could find iSlot
                // itself, and the old value would be lost.
                int iOldPosition = Array.IndexOf(m_CurrentActiveMapping, m_NextGenerationShuffle[iSlot]);
                m_CurrentActiveMapping[iSlot] = m_NextGenerationShuffle[iSlot];
                m_CurrentActiveMapping[iOldPosition] = iNewPosition;
            }
            // Clamp current mapping to total slots
            m_CurrentMappingIndex.Clear();
            // Example with 3 slots and active entries 7, 2, 15: the pairs (0,7), (1,2), (2,15)
            // sort by value to (1,2), (0,7), (2,15), so the mapping is 1, 0, 2, which are slot
            // indices ordered by their assigned position. The values are distinct, so the unstable
            // List.Sort still gives a fixed order. The active array has 24 entries, so at most 24
            // slots fit.
            for (int i = 0; i < _iTotalSlots; i++) {
                m_CurrentMappingIndex.Add(new KeyValuePair<int, int>(i, m_CurrentActiveMapping[i]));
            }
            // Need to sort by mapped building id
            m_CurrentMappingIndex.Sort(delegate (KeyValuePair<int, int> el1, KeyValuePair<int, int> el2) { return el1.Value.CompareTo(el2.Value); });
            m_CurrentMapping.Clear();
            for (int i = 0; i < _iTotalSlots; i++) {
                m_CurrentMapping.Add(m_CurrentMappingIndex[i].Key);
            }
            _iNextChangeStep = m_iNextChangeStep;
            return true;
        }


        void ComputeGeneration(long _iGeneration, List<int> _GenerationShuffle) {
            _GenerationShuffle.Clear();
            for (int i = 0; i < 24; i++)
                _GenerationShuffle.Add(i);

            // The generation, multiplied by 127 and shifted left 31 bits in wrapping ulong
            // arithmetic, is XORed into the seed, so each generation number gets its own
            // reproducible shuffle of 0..23.
            ulong iSeed = (uint)m_iSeed;
            ulong Generation = (ulong)_iGeneration;
            {
                iSeed ^= (Generation * 128 - Generation) << 31;
            }

            _GenerationShuffle.IntRandomShuffle(new IntRandom(iSeed));
        }

        long GetGenerationNumber(long _iStep, out int _iSwap, out long _iCurrentChangeStep, out long _iNextChangeStep) {
            // Window length is the full shuffle duration divided by 24, rounded down.
            long iSwapDurationSteps = MDMain.Instance.Globals.SupportFullShuffleDurationSteps / 24;
            long iSwapCounter = (_iStep + m_iStepOffset);
            // Example with a full shuffle of 2400 steps and offset 50: step 1000 gives counter
            // 1050, which splits into quotient 10 and remainder 50. The window is then steps 950
            // to 1049, the swap index is 10, and the generation is 1050 / 2400 = 0.
            long iGeneration = Math.DivRem(iSwapCounter, iSwapDurationSteps, out _iCurrentChangeStep);
            _iCurrentChangeStep = _iStep - _iCurrentChangeStep;
            _iSwap = (int)(iGeneration % 24);
            _iNextChangeStep = _iCurrentChangeStep + iSwapDurationSteps;
            return (_iStep + m_iStepOffset) / MDMain.Instance.Globals.SupportFullShuffleDurationSteps;
        }

        public static int GetCurrentStatisticsPeriod() {
            // Frontend.Version.UseOldVersion switches to the fixed weekly scheme below.
            if (Frontend.Version.UseOldVersion) {
                return GetCurrentStatisticsPeriod_Version11();
            }
            DateTime referenceDate = DateTime.FromBinary(MDMain.Instance.Globals.SupportReferenceDate);
            int iDays = (int)(DateTime.UtcNow - referenceDate).TotalDays;
            // Whole elapsed days divided by the period length. For example, 20 days with 7-day
            // periods gives period 2.
            return iDays / MDMain.Instance.Globals.SupportResetperiodDurationDays;
        }

        public static DateTime GetNextSupportResetDateUTC() {
            DateTime referenceDate = DateTime.FromBinary(MDMain.Instance.Globals.SupportReferenceDate);
            // The start of the following period, counted from the configured reference date. For
            // example, in period 2 with 7-day periods, the next reset is the reference date plus
            // 21 days.
            DateTime nextReset = referenceDate.AddDays((GetCurrentStatisticsPeriod() + 1) * MDMain.Instance.Globals.SupportResetperiodDurationDays);
            return nextReset;
        }


        public static int GetCurrentStatisticsPeriod_Version11() {
            DateTime referenceDate = new DateTime(2015, 1, 5); // Monday
            int iDays = (int)(DateTime.UtcNow - referenceDate).TotalDays;
            return iDays / 7; // New periods are at Monday 00:00UTC
        }

        public static void Unload() {
        }

        /// <summary>
        /// Called by Frontend.VersionManager on a build switch. SupportHelper keeps no static
        /// fields, so Unload has nothing to clear.
        /// </summary>
        public static void VersionChangeReset() {
            Unload();
        }
    }
}
