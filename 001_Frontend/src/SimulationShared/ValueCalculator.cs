using GameStaticData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimulationShared
{
    /// <summary>
    /// Calculates the total aspect value for a group of aspects.
    /// </summary>
    public class ValueCalculator
    {
        /// <summary>
        /// Maps each aspect type to calculation groups in ascending order, and each group to its
        /// aspects. A null value means the type is in the filter but has no aspects yet.
        /// </summary>
        private Dictionary<EAspectType, SortedDictionary<int, List<MDAspect>>> m_AspectByTypeGrouped;

        /// <summary>
        /// Creates a new instance of a value calculator.
        /// </summary>
        /// <param name="_filter">List of aspect types for which we need the sum of values.</param>
        public ValueCalculator(ICollection<EAspectType> _filter)
        {
            m_AspectByTypeGrouped = new Dictionary<EAspectType, SortedDictionary<int, List<MDAspect>>>(_filter.Count);
            foreach(EAspectType type in _filter)
            {
                // A key set to null marks the type as wanted. ComputeAdd skips it until an aspect
                // arrives.
                AspectByTypeGrouped.Add(type, null);
            }
        }

        /// <summary>
        /// Adds a new aspect to calculate.
        /// </summary>
        /// <param name="_aspect">The additional aspect.</param>
        public void AddAspect(MDAspect _aspect)
        {
            SortedDictionary<int, List<MDAspect>> aspectsByType;
            // The aspect Id is used as its EAspectType key.
            if(!AspectByTypeGrouped.TryGetValue(_aspect.Id, out aspectsByType))
                return; // this aspect is not in our filter list, no need to add it

            if(aspectsByType == null)
            {
                aspectsByType = new SortedDictionary<int, List<MDAspect>>();
                AspectByTypeGrouped[_aspect.Id] = aspectsByType;
            }

            List<MDAspect> aspectsForCalcGroup;
            if(!aspectsByType.TryGetValue(_aspect.CalculationGroup, out aspectsForCalcGroup))
            {
                aspectsForCalcGroup = new List<MDAspect>(1);
                aspectsByType.Add(_aspect.CalculationGroup, aspectsForCalcGroup);
            }

            aspectsForCalcGroup.Add(_aspect);
        }

        /// <summary>
        /// Adds a new aspect to calculate.
        /// </summary>
        /// <param name="_aspect">The additional aspect.</param>
        public void AddAspect(MDCollection<EAspectType, MDAspect> _aspects)
        {
            foreach(MDAspect aspect in _aspects)
            {
                AddAspect(aspect);
            }
        }

        /// <summary>
        /// Calculate total values
        /// </summary>
        /// <param name="_result">Result dictionary in which the values are added. The result dictionary will not be cleared at the beginning.</param>
        public void ComputeAdd(Dictionary<EAspectType, double> _result)
        {
            foreach(KeyValuePair<EAspectType, SortedDictionary<int, List<MDAspect>>> aspectsByTypeGrouped in AspectByTypeGrouped)
            {
                if(aspectsByTypeGrouped.Value != null)
                {
                    double f = 0;
                    // Groups are applied in ascending key order. Flat values are added first, then
                    // the group's percent total scales the running sum, so order matters. For
                    // example, a flat 100 with 0.1 gives 110, then a flat 10 with 0.5 gives 180.
                    foreach(List<MDAspect> aspectsInCalculationGroup in aspectsByTypeGrouped.Value.Values)
                    {
                        double fBonusTotal = 0;
                        foreach(MDAspect mdAspect in aspectsInCalculationGroup)
                        {
                            if(mdAspect.IsPercentage)
                            {
                                fBonusTotal += mdAspect.Value;
                            }
                            else
                            {
                                f += mdAspect.Value;
                            }
                        }

                        // add total percentage to current total
                        f += f * fBonusTotal;
                    }

                    // The result is added onto what the dictionary already holds, so repeated
                    // calls accumulate.
                    if(_result.ContainsKey(aspectsByTypeGrouped.Key))
                    {
                        _result[aspectsByTypeGrouped.Key] += f;
                    }
                    else
                    {
                        _result.Add(aspectsByTypeGrouped.Key, f);
                    }
                }
            }
        }

        private Dictionary<EAspectType, SortedDictionary<int, List<MDAspect>>> AspectByTypeGrouped { get { return m_AspectByTypeGrouped; } }
    }
}
