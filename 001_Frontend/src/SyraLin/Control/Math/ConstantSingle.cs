/*
 * Creates producers of fixed float values, sharing one cached producer for 0 and one for 1 instead
 * of allocating a new one each time. The version hooks null the cache through ResetContainer and
 * rebuild it through UpdateResetContainer. Between those two calls, CreateConstant(0) and
 * CreateConstant(1) return null.
 */
using System.Runtime.CompilerServices;

namespace SyraLin.Control.Math
{
    public class ConstantSingle
    {
        [SyraLin.Base.MergerCustomReset]
        internal static void VersionChangeReset()
        {
            ResetContainer();
        }

        internal static void VersionChangeRestart()
        {
            UpdateResetContainer();
        }

        internal static void VersionChangeInit()
        {
            IncrementResetCounter();
            UpdateResetContainer();
        }

		#region Fields
        protected float m_X;
        protected static RequestSingle ZeroConstant = new RequestSingle(new ConstantSingle(0.0f).GetX);
        protected static RequestSingle OneConstant = new RequestSingle(new ConstantSingle(1.0f).GetX);
		#endregion
		#region Methods
        public static RequestSingle CreateConstant(float value)
        {
            // Exact comparison, so -0.0f matches 0.0f and gets the shared zero. NaN equals
            // nothing, and values like 1e-7 allocate a new producer.
            if (value == 0.0f)
            {
                return ZeroConstant;
            }
            else if (value == 1.0f)
            {
                return OneConstant;
            }
            return new RequestSingle(new ConstantSingle(value).GetX);
        }
		#endregion
		#region Constructors
        /// <summary>
        /// Protected, so outside derived classes, instances come only through CreateConstant and
        /// the cache.
        /// </summary>
        protected ConstantSingle(float x)
        {
            m_X = x;
        }
		#endregion
		#region Methods
        public float GetX()
        {
            return m_X;
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public new static void IncrementResetCounter()
        {
            Frontend.VersionManager.ResetCounter += 1;
        }
		#endregion

        public new static void ResetContainer()
        {
            OneConstant = null;
            ZeroConstant = null;
        }

        public new static void UpdateResetContainer()
        {
            ZeroConstant = new RequestSingle(new ConstantSingle(0.0f).GetX);
            OneConstant = new RequestSingle(new ConstantSingle(1.0f).GetX);
        }
    }
}
