using System;

using SyraLin.Math.Base;
using SyraLin.Control;
using System.Runtime.CompilerServices;

namespace SyraLin.Draw.FX
{
    /// <summary>
    /// Contains all animation-related data and functions.
    /// </summary>
    public class MasterActionContext
    {
        [SyraLin.Base.MergerCustomReset]
        internal static void VersionChangeReset()
        {
            VersionTest__MasterActionContext__static();
        }

        internal static void VersionChangeRestart()
        {
            VersionTest__MasterActionContext__staticReset();
        }

        internal static void VersionChangeInit()
        {
            VersionTest__MasterActionContext();
            VersionTest__MasterActionContext__staticReset();
        }

        /// <summary>
        /// Gets or sets the progress of the current animation.
        /// </summary>
        /// <value>
        /// The progress of the current animation (from 0 to 1).
        /// </value>
        public float Progress
        {
            get
            {
                return m_Progress;
            }

            set
            {
                m_Progress = value;
            }
        }

        /// <summary>
        /// Gets the progress getter.
        /// </summary>
        /// <value>
        /// The progress getter.
        /// </value>
        public static RequestSingle ProgressGetter
        {
            get
            {
                return m_ProgressGetter;
            }
        }

        /// <summary>
        /// Gets the current <see cref="MasterActionContext"/> instance.
        /// </summary>
        /// <value>
        /// The current <see cref="MasterActionContext"/> instance.
        /// </value>
        public static MasterActionContext Current
        {
            get
            {
                return m_Current;
            }
        }
        
        /// <summary>
        /// Gets the current progress. Required for the <see cref="ProgressGetter"/> variable.
        /// </summary>
        /// <returns>
        /// The current animation progress.
        /// </returns>
        protected static float GetCurrentProgress()
        {
            // Reads the shared Current instance, so all users of ProgressGetter see the same
            // progress value.
            return Current.Progress;
        }

        /// <summary>
        /// The progress of the current animation.
        /// </summary>
        private float m_Progress = 0;
        /// <summary>
        /// The current <see cref="MasterActionContext"/> instance. Required for the <see cref="Current "/> variable.
        /// </summary>
        private static MasterActionContext m_Current = new MasterActionContext();
        /// <summary>
        /// The progress getter. Required for the <see cref="ProgressGetter "/> variable.
        /// </summary>
        private static RequestSingle m_ProgressGetter = new RequestSingle( GetCurrentProgress );

        [MethodImpl( MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization )]
        public static void VersionTest__MasterActionContext()
        {
            Frontend.VersionManager.ResetCounter++;
        }
        public static void VersionTest__MasterActionContext__static()
        {
            // Leaves Current and ProgressGetter null until the static reset runs;
            // GetCurrentProgress would throw in between.
            m_ProgressGetter = null;
            m_Current = null;
        }
        public static void VersionTest__MasterActionContext__staticReset()
        {
            // Recreates the shared context, so progress returns to 0.
            m_Current = new MasterActionContext();
            m_ProgressGetter = new RequestSingle( GetCurrentProgress );
        }
    }
}
