/*
 * Provides linear and cubic interpolation over a fixed set of value types through per-type
 * interpolator objects that Create builds on first request and caches in a shared, lock-guarded
 * dictionary. Most interpolators derive from InterpolatorBase, which expresses both blends using
 * only three per-type operations: scale, add and subtract. The int and Color variants do their
 * arithmetic in float so they can round or clamp the result. The non-generic IInterpolator lets
 * callers work with boxed values when the type is only known at run time. The reset methods
 * replace or drop the cache, and Create cannot run after ReleaseStatics until ResetStatics
 * restores it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace SyraLin.Math
{
    public static partial class Interpolation
    {
        /// <summary>
        /// The interpolation modes
        /// </summary>
        public enum Mode
        {
            /// <summary>
            /// none
            /// </summary>
            None,

            /// <summary>
            /// Linear
            /// </summary>
            Linear,

            /// <summary>
            /// Cubic
            /// </summary>
            Cubic
        }

        /// <summary>
        /// Type-less access to an interpolator; the values are boxed values of its type.
        /// </summary>
        public interface IInterpolator
        {
            /// <summary>
            /// Each argument must be a boxed value of the implementing type; implementations unbox
            /// with a cast, so any other type throws InvalidCastException.
            /// </summary>
            object Linear(object p0, object p1, float t);
            object Cubic(object p0, object p1, object p2, object p3, float t);
        }

        public interface IInterpolator<T> : IInterpolator
        {
            T Linear(T p0, T p1, float t);
            T Cubic(T p0, T p1, T p2, T p3, float t);
        }

        /// <summary>
        /// Maps a value type to its single interpolator instance, stored as object because each
        /// entry is a different IInterpolator&lt;T&gt;; the dictionary also serves as the lock
        /// object for Create.
        /// </summary>
        private static Dictionary<Type, object> s_dInterpolators = new Dictionary<Type, object>();

        /// <summary>
        /// Returns the cached interpolator for T, building it on first request, so every caller
        /// asking for the same T shares one instance; this works because no interpolator keeps
        /// per-call state. A type outside the six supported ones throws NotImplementedException and
        /// is not cached, so each later request for it throws again.
        /// </summary>
        public static IInterpolator<T> Create<T>()
        {
            object oInterpolator = null;
            lock (s_dInterpolators)
            {
                if (!s_dInterpolators.TryGetValue(typeof (T), out oInterpolator))
                {
                    if (typeof (T) == typeof (Vector4))
                        oInterpolator = new Vector4Interpolator();
                    else if (typeof (T) == typeof (Vector3))
                        oInterpolator = new Vector3Interpolator();
                    else if (typeof (T) == typeof (Vector2))
                        oInterpolator = new Vector2Interpolator();
                    else if (typeof (T) == typeof (float))
                        oInterpolator = new FloatInterpolator();
                    else if (typeof (T) == typeof (Color))
                        oInterpolator = new ColorInterpolator();
                    else if (typeof (T) == typeof (int))
                        oInterpolator = new IntInterpolator();
                    else
                        throw new NotImplementedException(
                            "This looks like a fun task for Alex or Sam. If tyopeof(T) is IStructViewModel<>, the property needs an [ExpandableObject] attribute.");
                    s_dInterpolators[typeof (T)] = oInterpolator;
                }
            }
            // The cast cannot fail for a cached entry, since each entry is stored under the type
            // it implements.
            return (IInterpolator<T>) oInterpolator;
        }

        public static void ReleaseStatics()
        {
            // After this, Create throws when it tries to lock a null dictionary, until
            // ResetStatics runs.
            s_dInterpolators = null;
        }

        public static void ResetStatics()
        {
            s_dInterpolators = new Dictionary<Type, object>();
        }

        /// <summary>
        /// The attribute keeps this a separate call that the JIT neither inlines nor optimizes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            Frontend.VersionManager.ResetCounter++;
        }

        /// <summary>
        /// Version change: starts an empty interpolator cache, as the static initialiser does.
        /// </summary>
        internal static void VersionChangeReset()
        {
            ResetStatics();
        }

        /// <summary>
        /// Restart and Init also discard every cached interpolator, so later Create calls build
        /// fresh ones.
        /// </summary>
        internal static void VersionChangeRestart()
        {
            ResetStatics();
        }

        internal static void VersionChangeInit()
        {
            ResetStatics();
        }

        /// <summary>
        /// Subclasses supply only Scale, Add and Subtract. Linear computes p0*(1-t) + p1*t, so t =
        /// 0 gives p0 and t = 1 gives p1.
        /// </summary>
        private abstract class InterpolatorBase<T> : IInterpolator<T>
        {
            public abstract T Scale(T p, float t);
            public abstract T Add(T left, T right);
            public abstract T Subtract(T left, T right);

            public T Linear(T p0, T p1, float t)
            {
                return Add(Scale(p0, 1f - t), Scale(p1, t));
            }

            public object Linear(object p0, object p1, float t)
            {
                return Linear((T) p0, (T) p1, t);
            }

            /// <summary>
            /// This is a Catmull-Rom segment between p1 and p2, with p0 and p3 shaping the
            /// tangents: result = a*t³ + b*t² + c*t + d. At t = 0 only d = p1 remains. At t = 1 the
            /// p0 and p3 coefficients of a+b+c+d each sum to zero and the p2 coefficients to one,
            /// so the curve ends on p2. The method is virtual so that types whose arithmetic cannot
            /// hold negative intermediate terms can override it.
            /// </summary>
            public virtual T Cubic(T p0, T p1, T p2, T p3, float t)
            {
                float t2 = t*t;
                T a = Add(Subtract(Add(Scale(p0, -0.5f), Scale(p1, 1.5f)), Scale(p2, 1.5f)), Scale(p3, 0.5f));
                T b = Subtract(Add(Subtract(p0, Scale(p1, 2.5f)), Scale(p2, 2f)), Scale(p3, 0.5f));
                T c = Add(Scale(p0, -0.5f), Scale(p2, 0.5f));
                T d = p1;
                return
                    Add(
                        Add(Add(Scale(a, t*t2), Scale(b, t2)), Scale(c, t)),
                        d);
            }

            public object Cubic(object p0, object p1, object p2, object p3, float t)
            {
                return Cubic((T) p0, (T) p1, (T) p2, (T) p3, t);
            }
        }

        private class Vector4Interpolator : InterpolatorBase<Vector4>
        {
            public override Vector4 Scale(Vector4 p, float t)
            {
                return p*t;
            }

            public override Vector4 Add(Vector4 left, Vector4 right)
            {
                return left + right;
            }

            public override Vector4 Subtract(Vector4 left, Vector4 right)
            {
                return left - right;
            }
        }

        private class Vector3Interpolator : InterpolatorBase<Vector3>
        {
            public override Vector3 Scale(Vector3 p, float t)
            {
                return p*t;
            }

            public override Vector3 Add(Vector3 left, Vector3 right)
            {
                return left + right;
            }

            public override Vector3 Subtract(Vector3 left, Vector3 right)
            {
                return left - right;
            }
        }

        private class Vector2Interpolator : InterpolatorBase<Vector2>
        {
            public override Vector2 Scale(Vector2 p, float t)
            {
                return p*t;
            }

            public override Vector2 Add(Vector2 left, Vector2 right)
            {
                return left + right;
            }

            public override Vector2 Subtract(Vector2 left, Vector2 right)
            {
                return left - right;
            }
        }

        private class FloatInterpolator : InterpolatorBase<float>
        {
            public override float Scale(float p, float t)
            {
                return p*t;
            }

            public override float Add(float left, float right)
            {
                return left + right;
            }

            public override float Subtract(float left, float right)
            {
                return left - right;
            }
        }

        /// <summary>
        /// Takes int inputs but does all arithmetic in float, since the scaled terms are
        /// fractional.
        /// </summary>
        private class IntInterpolator : IInterpolator<int>
        {
            private float Scale(float p, float t)
            {
                return p*t;
            }

            private float Add(float left, float right)
            {
                return left + right;
            }

            private float Subtract(float left, float right)
            {
                return left - right;
            }

            public int Linear(int p0, int p1, float t)
            {
                // Math.Round rounds halves to even: p0 = 10, p1 = 20, t = 0.25 gives 7.5 + 5 =
                // 12.5, which becomes 12.
                return (int) System.Math.Round((p0*(1f - t)) + (p1*t));
            }

            public int Cubic(int p0, int p1, int p2, int p3, float t)
            {
                float t2 = t*t;
                float a = Add(Subtract(Add(Scale(p0, -0.5f), Scale(p1, 1.5f)), Scale(p2, 1.5f)), Scale(p3, 0.5f));
                float b = Subtract(Add(Subtract(p0, Scale(p1, 2.5f)), Scale(p2, 2f)), Scale(p3, 0.5f));
                float c = Add(Scale(p0, -0.5f), Scale(p2, 0.5f));
                int d = p1;
                // The cast truncates toward zero instead of rounding, so a cubic result of 12.9
                // gives 12 where Linear's rounding would give 13.
                return (int) Add(Add(Add(Scale(a, t*t2), Scale(b, t2)), Scale(c, t)), d);
            }

            public object Linear(object p0, object p1, float t)
            {
                return Linear((int) p0, (int) p1, t);
            }

            public object Cubic(object p0, object p1, object p2, object p3, float t)
            {
                return Cubic((int) p0, (int) p1, (int) p2, (int) p3, t);
            }
        }

        private class ColorInterpolator : InterpolatorBase<Color>
        {
            /// <summary>
            /// FromArgb rejects channels outside 0 to 255, so this method and Linear are only
            /// usable with t between 0 and 1. Each scaled channel is truncated, and two truncated
            /// shares never sum above 255.
            /// </summary>
            public override Color Scale(Color p, float t)
            {
                return Color.FromArgb((int) (p.A*t), (int) (p.R*t), (int) (p.G*t), (int) (p.B*t));
            }

            public override Color Add(Color left, Color right)
            {
                return Color.FromArgb(left.A + right.A, left.R + right.R, left.G + right.G, left.B + right.B);
            }

            public override Color Subtract(Color left, Color right)
            {
                return Color.FromArgb(left.A - right.A, left.R - right.R, left.G - right.G, left.B - right.B);
            }

            /// <summary>
            /// A shared float interpolator with no per-call state, which CubicChannel reuses for
            /// every channel.
            /// </summary>
            private static readonly FloatInterpolator s_channelInterpolator = new FloatInterpolator();

            /// <summary>
            /// Overridden because some Catmull-Rom coefficients are negative and the sum can
            /// overshoot, which the Color operations cannot represent. Each channel is instead
            /// computed in float and clamped: channels 0, 255, 255, 0 at t = 0.5 give -31.875 +
            /// 63.75 + 255 = 286.875, which is clamped to 255.
            /// </summary>
            public override Color Cubic(Color p0, Color p1, Color p2, Color p3, float t)
            {
                return Color.FromArgb(CubicChannel(p0.A, p1.A, p2.A, p3.A, t),
                    CubicChannel(p0.R, p1.R, p2.R, p3.R, t),
                    CubicChannel(p0.G, p1.G, p2.G, p3.G, t),
                    CubicChannel(p0.B, p1.B, p2.B, p3.B, t));
            }

            private static int CubicChannel(int c0, int c1, int c2, int c3, float t)
            {
                float v = s_channelInterpolator.Cubic(c0, c1, c2, c3, t);
                // Clamps to the range 0 to 255 before the cast, which then truncates the fraction.
                return (int) System.Math.Max(0f, System.Math.Min(255f, v));
            }
        }
    }
}
