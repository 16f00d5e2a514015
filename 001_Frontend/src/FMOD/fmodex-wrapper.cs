/*
 * Wraps native FMOD handles in managed classes whose equality and hash code follow the wrapped
 * pointer, so two wrapper objects around the same native object compare equal. FMOD.System passes
 * its stored pointer to entry points in the native fmod library for release, mixer suspend and
 * resume, and reading 3D settings. FMOD.Studio.HandleBase offers the same pointer-based equality
 * and also exposes the raw pointer.
 */
using System;
using System.Runtime.InteropServices;


#pragma warning disable 0219

namespace FMOD
{
    public class HandleBase
    {
        public HandleBase(IntPtr newPtr)
        {
            rawPtr = newPtr;
        }

        /// <summary>
        /// Delegates to the typed overload; an argument that is not a HandleBase becomes null
        /// through the as-cast and so compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as HandleBase);
        }
        public bool Equals(HandleBase p)
        {
            // Casting to object makes this a plain reference null check instead of calling the
            // overloaded == operator declared below.
            return ((object)p != null) && (rawPtr == p.rawPtr);
        }

        public override int GetHashCode()
        {
            // Hashing the pointer keeps GetHashCode consistent with Equals, so wrappers around one
            // native object share a hash bucket.
            return rawPtr.GetHashCode();
        }

        /// <summary>
        /// Two nulls or the same reference are equal, exactly one null is unequal, and otherwise
        /// the native pointers decide.
        /// </summary>
        public static bool operator ==(HandleBase a, HandleBase b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.rawPtr == b.rawPtr;
        }
        public static bool operator !=(HandleBase a, HandleBase b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Native object address passed to every fmod call; FMOD.System.release resets it to
        /// IntPtr.Zero.
        /// </summary>
        protected IntPtr rawPtr;
    }

    public class System : HandleBase
    {
        public RESULT release()
        {
            
            RESULT result = FMOD_System_Release(this.rawPtr);
            // The pointer is cleared only on success, so a failed release leaves the handle
            // pointing at the native object and the call can be tried again.
            if (result == RESULT.OK)
            {
                this.rawPtr = IntPtr.Zero;


            }
            return result;
        }

        public RESULT get3DSettings(out float dopplerscale, out float distancefactor, out float rolloffscale)
        {
            return FMOD_System_Get3DSettings(this.rawPtr, out dopplerscale, out distancefactor, out rolloffscale);
        }
        public RESULT mixerSuspend()
        {
            return FMOD_System_MixerSuspend(this.rawPtr);
        }

        public RESULT mixerResume()
        {
            return FMOD_System_MixerResume(this.rawPtr);
        }
		
        public System(IntPtr raw) : base(raw) { }
        #region importfunctions

        /// <summary>
        /// Each entry point is resolved from the native fmod library and reports failure through
        /// its RESULT code rather than by throwing.
        /// </summary>
        [DllImport("fmod")]
        private static extern RESULT FMOD_System_Release           (IntPtr system);
        [DllImport("fmod")]
        private static extern RESULT FMOD_System_MixerSuspend      (IntPtr system);
        [DllImport("fmod")]
        private static extern RESULT FMOD_System_MixerResume       (IntPtr system);
        [DllImport("fmod")]
        private static extern RESULT FMOD_System_Get3DSettings     (IntPtr system, out float dopplerscale, out float distancefactor, out float rolloffscale);
        #endregion
    }
}

namespace FMOD.Studio
{
    public abstract class HandleBase
    {
        protected IntPtr rawPtr;

        public HandleBase(IntPtr newPtr)
        {
            rawPtr = newPtr;
        }

        /// <summary>
        /// Unlike the low-level HandleBase, which keeps its pointer protected, this one exposes it
        /// to callers.
        /// </summary>
        public IntPtr getRaw()
        {
            return rawPtr;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as HandleBase);
        }
        public bool Equals(HandleBase p)
        {
            return ((object)p != null) && (rawPtr == p.rawPtr);
        }

        public override int GetHashCode()
        {
            return rawPtr.GetHashCode();
        }

        public static bool operator ==(HandleBase a, HandleBase b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.rawPtr == b.rawPtr;
        }
        public static bool operator !=(HandleBase a, HandleBase b)
        {
            return !(a == b);
        }
    }
}
