using System;
using GameStaticData;
using SimulationShared.Combat;

namespace SimulationShared
{
    /// <summary>
    ///<para>Value container for resources.</para> Provides methods for interactions with resources.
    /// </summary>
    public struct ResourceInfo
    {
        private double fBase;
        private long iStep;
        private double fDelta;
        private double fStorage;
        private double fMinValue;

        /// <summary>
        /// This is a relative comparison with tolerance 1e-15 times the sum of the magnitudes. It
        /// means that 0 equals only 0.
        /// </summary>
        public static bool FloatEqual(double _f1, double _f2)
        {
            double fDiff=Math.Abs(_f1-_f2);
            double fSum=Math.Abs(_f1)+Math.Abs(_f2);

            return (fDiff <= fSum * 1e-15);
        }

        public ResourceInfo(long _iStep, double _fBase, double _fDelta, double _fStorage)
        {
            fBase = _fBase;
            iStep = _iStep;
            fDelta = _fDelta;
            fStorage = _fStorage;
            fMinValue = 0;
        }

        /// <summary>
        /// Returns how much more of this resource than this Resources Info can be stored when it is at the provided step.
        /// </summary>
        /// <param name="_iStep"></param>
        /// <returns></returns>
        public double GetCapacityLeft(long _iStep)
        {
            return Math.Max(0,Storage-GetValue(_iStep));
        }

        public double GetOverflow(long _iStep)
        {
            // This is the amount accumulated past max(Storage, BaseValue), clamped to the range 0
            // to 99999999. Unlike GetValue, it is not capped at Storage.
            return Math.Min(99999999.0, Math.Max(BaseValue + ((_iStep - iStep) * Delta) - Math.Max(Storage, BaseValue), 0));
        }

        /// <summary>
        /// The value moves linearly from BaseValue at BaseValueStep. A falling value stops at
        /// MinValue. A rising value stops at Storage. A value already at or over Storage stays
        /// frozen at BaseValue.
        /// </summary>
        public double GetValue(long _iStep)
        {
            if(Delta<0.0)
            {
                return Math.Max(BaseValue+(_iStep-iStep)*Delta, MinValue);
            }

            if(BaseValue<Storage)
            {
                return Math.Min(BaseValue+(_iStep-iStep)*Delta,Storage);
            }

            return BaseValue;
        }

        /// <summary>
        /// Adds a value to the resource to the Value as of this step, and stores this so this step becomes the new base for future calculations.
        /// Note: This is to be used when the value should be capped at Max & Min.
        /// </summary>
        public bool AddValue(long _iStep, double _fBaseAdd)
        {
            double fCurrentValue= GetValue(_iStep);
            // This only clamps at MinValue, so a positive add can push the value above Storage.
            double fNewValue=Math.Max(fCurrentValue+_fBaseAdd, MinValue);

            // Nothing changes when the result equals the current value. The return value tells
            // callers whether the base was rebased.
            if(!FloatEqual(fNewValue, fCurrentValue))
            {
                iStep=_iStep;
                fBase=fNewValue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds a value to the resource to the Value as of this step, and stores this so this step becomes the new base for future calculations.
        /// Note: This is to be used ONLY when the value should be capped at the storage size.
        /// </summary>
        public bool AddValueCapped(long _iStep, double _fBaseAdd)
        {
            double fCurrentValue= GetValue(_iStep);
            double fNewValue;
            if(_fBaseAdd>0)
            {
                // Once at or above Storage, further positive adds are refused, but withdrawals are
                // still allowed.
                if(fCurrentValue>=fStorage)
                    return false;//Storage post limit only allows "withdarwal"
                fNewValue=Math.Min(fCurrentValue+_fBaseAdd, fStorage);
            }
            else
            {
                fNewValue=Math.Max(fCurrentValue+_fBaseAdd, MinValue);
            }

            if(!FloatEqual(fNewValue, fCurrentValue))
            {
                iStep=_iStep;
                fBase=fNewValue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Calculates how far into the future there will be that much of this resource. If it is already there, the current step will be returned.
        /// If the available resources can never meet the demands <c>-1</c> is returned.
        /// </summary>
        /// <param name="_iStep">The current step at which the Resource is inspected.</param>
        /// <param name="_fValue">The target Resource.</param>
        /// <returns>The first step at on or after <paramref name="_iStep"/> when the <paramref name="_fValue"/>.</returns>
        public long PredictResourceAvailabilityStep(long _iStep, double _fValue)
        {
            if(GetValue(_iStep)>=_fValue)
                return _iStep;//Resource Demand already met.

            if(fStorage<_fValue)
                return -1;//Out of Storage Capacity, this will never happen

            // A change rate of 1e-15 or less per step is treated as never reaching the target.
            if(fDelta<=1e-15)
                return -1;//How can we never meet demand.

            //This tells when the needed amount will be available.
            double fStepsPast=(_fValue-fBase)/fDelta;
            // The step count is clamped below long.MaxValue so the cast cannot overflow. Adding
            // iStep can still exceed that range.
            return (long)Math.Ceiling(Math.Min(fStepsPast, 9.223372036854776e+16))+iStep;
        }

        /// <summary>
        /// Gets the amount of time (in steps) it would take to fill this Storage from empty to full if this resource got all of the processing resources.
        /// </summary>
        /// <returns></returns>
        public long GetFullProductionDurationSteps()
        {
            // A Delta of 0 makes this division infinite before the cast, so callers should only
            // use it while the resource is producing.
            return (long)Math.Ceiling(Storage/Delta);
        }

        /// <summary>
        /// Returns true if this resources should currently be produced.
        /// </summary>
        /// <param name="_iStep">The Play Time step at which the production status is examined.</param>
        public bool IsProducing(long _iStep)
        {
            if(ResourceInfo.FloatEqual(fDelta,0))
                return false;
            return GetValue(_iStep)<Storage;
        }

        /// <summary>
        /// The Value as of the step this ResourceInfo was last modified.
        /// </summary>
        public double BaseValue { get { return fBase; } }

        /// <summary>
        /// The step this ResourceInfo was last modified.
        /// </summary>
        public long BaseValueStep { get { return iStep; } }

        /// <summary>
        /// The maximum Value of this Resource.
        /// </summary>
        public double Storage { get { return fStorage; } }

        /// <summary>
        /// The amount of this resource change per step.
        /// </summary>
        public double Delta { get { return fDelta; } }

        /// <summary>
        /// The min value of a reosurce, defaults to: 0;
        /// </summary>
        public double MinValue { get { return fMinValue; } }
    }

    /// <summary>
    ///<para>Immutable Value container for resources with values that do not depend on it's preceding steps.</para> Provides methods for interactions with resources.
    /// </summary>
    public struct ResourceInfoCapped
    {
        private double fBase;
        private long iStep;
        private double fDelta;
        private double fStorage;
        private double fMinValue;

        public ResourceInfoCapped(long _iStep, double _fBase, double _fDelta, double _fStorage, double _fMin)
        {
            fBase = _fBase;
            iStep = _iStep;
            fDelta = _fDelta;
            fStorage = _fStorage;
            fMinValue = _fMin;
        }

        public double GetValue(long _iStep)
        {
            // Always clamped into the range MinValue to Storage, whichever way the value moves.
            return Math.Max(Math.Min(fBase + ((_iStep - iStep) * fDelta), fStorage), fMinValue);
        }
    }
}
