/*
 * Computes the cost of moving a distance, charging the stretch beyond each configured threshold at
 * that threshold's reduced rate and the remainder at the full per-field rate.
 */
using GameStaticData;
using SyraLin.Math;
using SimulationShared.Combat;
using SimulationShared.Combat.Math;

namespace SimulationShared {
    /// <summary>
    /// Pure functions for generic simulation calculations
    /// </summary>
    public static class SimCalculation {

        public static double CalculateBaseMoveCost(double _fBaseCostPerField, double _fDistance) {
            double fCost = 0;
            double fEffectiveDistance = _fDistance;
            if (_fDistance > 0) {
                // Reductions apply in list order, and each one caps the remaining distance at its
                // FromDistance. Example: 2 per field, distance 30, one reduction from 20 at 50
                // percent: 10 fields cost 10, then the capped 20 cost 40, total 50. A distance of
                // zero or less costs 0.
                foreach (var MoveCostReduction in MDMain.Instance.Base.MoveCostReductions) {
                    if (fEffectiveDistance > MoveCostReduction.FromDistance) {
                        double fPartialDistance = fEffectiveDistance - MoveCostReduction.FromDistance;
                        fEffectiveDistance = MoveCostReduction.FromDistance;
                        fCost += fPartialDistance * _fBaseCostPerField * (1 - MoveCostReduction.ReductionPercent / 100.0);
                    }
                }
                fCost += fEffectiveDistance * _fBaseCostPerField;
            }
            return fCost;
        }



    }
}
