/*
 * Attaches a particle Emitter to a scene node and forwards write-only editor properties to it,
 * converting every angle from degrees to radians on the way. The constructor builds the emitter,
 * routes its per-particle OnEmit callback back here, then calls Reparent. Whenever a link is
 * present, the emitter's world matrix is the local coordinates passed through that link. The link
 * is refreshed on Reparent, on a LocalCoordinates change and on OnMasterPositionChanged. Property
 * setters are also reachable by numeric tag through a static ControlSetterFactory, which the
 * version-change hooks null out and rebuild.
 */
using System;
using SyraLin.Scene;
using SyraLin.Math;
using SyraLin.Control;
using SyraLin.Math.Attributes;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SyraLin.StatefullParticle;
using IxraNia.Shared.Attributes;
namespace SyraLin.Draw.Components
{
    public class StatefullParticleEmitter : INodeAttachment, IDisposable, INodePropertyAccess
    {
        /// <summary>
        /// Clears the shared setter factory; until VersionChangeRestart or VersionChangeInit runs,
        /// GetSetDelegate can resolve only the special-cased coordinates tag.
        /// </summary>
        [SyraLin.Base.MergerCustomReset]
        internal static void VersionChangeReset()
        {
            s_SetterFactory = null;
        }

        internal static void VersionChangeRestart()
        {
            s_SetterFactory = new ControlSetterFactory(typeof(StatefullParticleEmitter));
        }

        /// <summary>
        /// Unlike the restart hook, also bumps the global reset counter before rebuilding the
        /// factory.
        /// </summary>
        internal static void VersionChangeInit()
        {
            IncrementResetCounter();
            s_SetterFactory = new ControlSetterFactory(typeof(StatefullParticleEmitter));
        }

        Scene m_Scene;
        INodeLink m_Link;
        /// <summary>
        /// Owned by this attachment and disposed with it; every property setter below writes
        /// straight into it.
        /// </summary>
        Emitter m_Emitter;
        /// <summary>
        /// Starts as identity, so an emitter attached with no explicit local transform sits exactly
        /// at the link's child coordinates.
        /// </summary>
        CoordinateSystem m_LocalCoordinates = new CoordinateSystem(Matrix.Identity);
        StatefullParticle m_ParticleSystem;
        /// <summary>
        /// Used only for frame and flip choices in OnEmit, separate from the emitter's own Seed
        /// property.
        /// </summary>
        Random m_Random;

        public StatefullParticleEmitter(Scene scene, INodeLink link = null)
        {
            m_Scene = scene;
            m_Emitter = new Emitter();
            m_Emitter.OnEmit = OnEmit;
            // The tick count is cast to int, so only its low 32 bits seed the generator.
            m_Random = new Random((int)DateTime.Now.Ticks);
            // Runs last because Reparent writes m_Emitter.Coordinates and registers this instance
            // with the parent node.
            Reparent(link);
        }

        /// <summary>
        /// Called by the emitter for each new particle. With ParticleSystem.SpriteColumns 4 and
        /// SpriteRows 2 there are 8 sprites. A fixed InitialFrame of 10 becomes 10 % 8 = 2, and a
        /// randomized one comes from 0..7. Bit 1 of State marks a horizontal flip and bit 2 a
        /// vertical flip, each set with a one-in-two chance when its option is on. OR keeps any
        /// bits the emitter already set. It reads the privately gettable ParticleSystem, so that
        /// property must be assigned before particles are emitted.
        /// </summary>
        Particle OnEmit(Particle _particle)
        {
            int totalSpriteCount = ParticleSystem.SpriteColumns * ParticleSystem.SpriteRows;
            int initialFrame = ParticleSystem.InitialFrame;
            if (ParticleSystem.RandomizeInitialFrame)
            {
                initialFrame = m_Random.Next(totalSpriteCount);
            }
            _particle.InitialFrame = (Byte)(initialFrame % totalSpriteCount);
            _particle.State |= (ParticleSystem.RanodmizeHorizontalFlip && m_Random.Next(2) == 0) ? (Byte)1 : (Byte)0;
            _particle.State |= (ParticleSystem.RanodmizeVerticalFlip && m_Random.Next(2) == 0) ? (Byte)2 : (Byte)0;
            return _particle;
        }

        /// <summary>
        /// Clearing the link makes a second call, such as one from Dispose after a manual removal,
        /// do nothing.
        /// </summary>
        public void RemoveFromScene()
        {
            if (m_Link != null)
            {
                m_Link.Parent.RemoveAttachment(this);
                m_Link = null;
            }
        }

        /// <summary>
        /// A null link only clears the field and leaves the emitter's last coordinates in place. A
        /// non-null link positions the emitter first and then registers with the parent.
        /// </summary>
        public void Reparent(INodeLink link)
        {
            m_Link = link;
            if (m_Link != null)
            {
                m_Emitter.Coordinates = m_Link.CalculateChildCoordinates(m_LocalCoordinates).Matrix;
                m_Link.Parent.AddAttachment(this);
            }
        }

        /// <summary>
        /// The emitter is disposed before detaching, so the node drops an attachment whose emitter
        /// is already released.
        /// </summary>
        public void Dispose()
        {
            m_Emitter.Dispose();
            RemoveFromScene();
        }

        /// <summary>
        /// Write-mostly: the getter is private and serves OnEmit. The setter hands the emitter the
        /// wrapped inner system, or null when cleared, and keeps the wrapper for sprite and flip
        /// settings.
        /// </summary>
        [Browsable(false)]
        public StatefullParticle ParticleSystem
        {
            private get
            {
                return m_ParticleSystem;
            }

            set
            {
                m_Emitter.ParticleSystem = value == null ? null : value.ParticleSystem;
                m_ParticleSystem = value;
            }
        }

        [CanAnimate]
        [Category("Emitter properties")]
        public bool Active
        {
            set
            {
                m_Emitter.Active = value;
            }
        }

        /// <summary>
        /// Entered in degrees, e.g. 90 arrives at the emitter as about 1.5708 radians.
        /// </summary>
        public float OpeningAngleH
        {
            set
            {
                m_Emitter.OpeningAngleH = MathTools.DegreesToRadians(value);
            }
        }

        public float OpeningAngleV
        {
            set
            {
                m_Emitter.OpeningAngleV = MathTools.DegreesToRadians(value);
            }
        }

        [DisplayName("Velocity")]
        [Category("Initial properties")]
        [DefaultValue(0.1f)]
        [CanAnimate]
        [CanInterpolate]
        [StepHint(0.1f)]
        public float InitVelocity
        {
            set
            {
                m_Emitter.InitVelocity = value;
            }
        }

        [DisplayName("Velocity variation")]
        [Category("Initial properties")]
        [DefaultValue(0.5f)]
        [CanAnimate]
        [CanInterpolate]
        [StepHint(0.1f)]
        public float InitVelVariation
        {
            set
            {
                m_Emitter.InitVelVariation = value;
            }
        }

        [DisplayName("Life time")]
        [Category("Initial properties")]
        [DefaultValue(1.0f)]
        [CanAnimate]
        [CanInterpolate]
        [StepHint(0.1f)]
        public float LifeTime
        {
            set
            {
                m_Emitter.LifeTime = value;
            }
        }

        [DisplayName("Life variation")]
        [Category("Initial properties")]
        [DefaultValue(0.5f)]
        [CanAnimate]
        [CanInterpolate]
        [StepHint(0.1f)]
        public float LifeTimeVariation
        {
            set
            {
                m_Emitter.LifeTimeVariation = value;
            }
        }

        /// <summary>
        /// Passed through unchanged; FloatRange only bounds what the editor offers, and this setter
        /// does no clamping.
        /// </summary>
        [DisplayName("Emit rate")]
        [Category("Initial properties")]
        [DefaultValue(0.03f)]
        [CanAnimate]
        [CanInterpolate]
        [StepHint(0.01f)]
        [FloatRange(0.0f, 1.0f)]
        public float InvEmitRate
        {
            set
            {
                m_Emitter.InvEmitRate = value;
            }
        }

        [DisplayName("Emit rate variation")]
        [Category("Initial properties")]
        [CanAnimate]
        [CanInterpolate]
        [StepHint(0.1f)]
        public float EmitRateVariation
        {
            set
            {
                m_Emitter.EmitRateVariation = value;
            }
        }

        [DisplayName("Mass")]
        [Category("Initial properties")]
        [DefaultValue(1.0f)]
        [CanAnimate]
        [CanInterpolate]
        [StepHint(0.1f)]
        public float InitMass
        {
            set
            {
                m_Emitter.InitMass = value;
            }
        }

        [DisplayName("Mass variation")]
        [Category("Initial properties")]
        [CanAnimate]
        [CanInterpolate]
        [StepHint(0.1f)]
        public float InitMassVariation
        {
            set
            {
                m_Emitter.InitMassVariation = value;
            }
        }

        [DisplayName("Size")]
        [Category("Initial properties")]
        [DefaultValue(0.1f)]
        [CanAnimate]
        [CanInterpolate]
        [StepHint(0.1f)]
        public float InitSize
        {
            set
            {
                m_Emitter.InitSize = value;
            }
        }

        [DisplayName("Size variation")]
        [Category("Initial properties")]
        [CanAnimate]
        [CanInterpolate]
        [StepHint(0.1f)]
        public float InitSizeVariation
        {
            set
            {
                m_Emitter.InitSizeVariation = value;
            }
        }

        /// <summary>
        /// Start and end rotations and their variations are all converted from degrees just like
        /// the opening angles.
        /// </summary>
        public float StartRotation
        {
            set
            {
                m_Emitter.StartRotation = MathTools.DegreesToRadians(value);
            }
        }

        public float StartRotationVariation
        {
            set
            {
                m_Emitter.StartRotationVariation = MathTools.DegreesToRadians(value);
            }
        }

        public float EndRotation
        {
            set
            {
                m_Emitter.EndRotation = MathTools.DegreesToRadians(value);
            }
        }

        public float EndRotationVariation
        {
            set
            {
                m_Emitter.EndRotationVariation = MathTools.DegreesToRadians(value);
            }
        }

        /// <summary>
        /// Feeds the emitter's own randomness and has no effect on m_Random.
        /// </summary>
        public Int32 Seed
        {
            set
            {
                m_Emitter.Seed = value;
            }
        }

        [DisplayName("Shape")]
        [Category("Emitter properties")]
        [DefaultValue(EEmitterShape.Sphere)]
        [CanAnimate]
        public EEmitterShape EmitterShape
        {
            set
            {
                m_Emitter.EmitterShape = value;
            }
        }

        /// <summary>
        /// An unchecked int-to-enum cast, so an integer outside EEmitterShape's defined values is
        /// still forwarded as is. SetEmissionUnit and SetEmitterType follow the same pattern.
        /// </summary>
        public void SetEmitterShape(int value)
        {
            EmitterShape = (EEmitterShape)value;
        }

        [DisplayName("Unit")]
        [Category("Emitter properties")]
        [DefaultValue(EEmissionUnit.Meters)]
        [CanAnimate]
        public EEmissionUnit EmissionUnit
        {
            set
            {
                m_Emitter.EmissionUnit = value;
            }
        }

        public void SetEmissionUnit(int value)
        {
            EmissionUnit = (EEmissionUnit)value;
        }

        [DisplayName("Type")]
        [Category("Emitter properties")]
        [DefaultValue(EEmitterType.BaseEmitter)]
        [CanAnimate]
        public EEmitterType EmitterType
        {
            set
            {
                m_Emitter.EmitterType = value;
            }
        }

        public void SetEmitterType(int value)
        {
            EmitterType = (EEmitterType)value;
        }

        [Category("Emitter properties")]
        [DefaultValue(0.1f)]
        [CanAnimate]
        [CanInterpolate]
        [StepHint(0.1f)]
        public float Thickness
        {
            set
            {
                m_Emitter.Thickness = value;
            }
        }

        public Vector3 EmitterScale
        {
            set
            {
                m_Emitter.EmitterScale = value;
            }
        }

        /// <summary>
        /// Degrees in, radians out, stored through a temporary but otherwise identical to
        /// EmitterShapeAngleV.
        /// </summary>
        public float EmitterShapeAngleH
        {
            set
            {
                float _val = MathTools.DegreesToRadians(value);
                m_Emitter.EmitterShapeAngleH = _val;
            }
        }

        public float EmitterShapeAngleV
        {
            set
            {
                m_Emitter.EmitterShapeAngleV = MathTools.DegreesToRadians(value);
            }
        }

        [DisplayName("Index")]
        [Category("Emitter properties")]
        [CanAnimate]
        [CanInterpolate]
        public int EmitterEmitterIndex
        {
            set
            {
                m_Emitter.EmitterEmitterIndex = value;
            }
        }

        [DisplayName("Quota")]
        [Category("Emitter properties")]
        [CanAnimate]
        [CanInterpolate]
        public int EmitterEmitterQuota
        {
            set
            {
                m_Emitter.EmitterEmitterQuota = value;
            }
        }

        /// <summary>
        /// The getter returns the stored instance itself.
        /// </summary>
        [Browsable(false)]
        public CoordinateSystem LocalCoordinates
        {
            get
            {
                return m_LocalCoordinates;
            }
            // Without a link, the local matrix is used directly as world placement. With a link,
            // it is composed with the parent's transform.
            set
            {
                m_LocalCoordinates = value;
                if(m_Link != null)
                {
                    m_Emitter.Coordinates = m_Link.CalculateChildCoordinates(m_LocalCoordinates).Matrix;
                }
                else
                {
                    m_Emitter.Coordinates = m_LocalCoordinates.Matrix;
                }
            }
        }

        /// <summary>
        /// Expected to be called by the parent node when it moves. Nothing here checks for a
        /// missing link before dereferencing it.
        /// </summary>
        public void OnMasterPositionChanged()
        {
            m_Emitter.Coordinates = m_Link.CalculateChildCoordinates(m_LocalCoordinates).Matrix;
        }

        /// <summary>
        /// Method form of the write-only Active property, for callers that bind to methods rather
        /// than setters.
        /// </summary>
        public void SetActive(bool value)
        {
            this.Active = value;
        }

        /// <summary>
        /// Shared by all instances; built from this type so it can map tags onto this class's
        /// setters.
        /// </summary>
        static ControlSetterFactory s_SetterFactory = new ControlSetterFactory(typeof(StatefullParticleEmitter));

        /// <summary>
        /// The local-coordinates tag is answered here with a delegate to SetLocalCoordinates. Every
        /// other tag goes to the shared factory, which must currently exist.
        /// </summary>
        public object GetSetDelegate(uint tag)
        {
            switch (tag)
            {
                case 0xe5b929a6/*localCoordinates*/:
                    return new SetCoordinateSystem(this.SetLocalCoordinates);
            }
            return s_SetterFactory.GetSetter(tag, this);
        }

        /// <summary>
        /// Builds a new CoordinateSystem from the argument and assigns it through LocalCoordinates
        /// rather than the field, so the emitter matrix is recomputed too.
        /// </summary>
        public void SetLocalCoordinates(CoordinateSystem coordinates)
        {
            this.LocalCoordinates = new CoordinateSystem(coordinates);
        }

        /// <summary>
        /// Same effect as VersionChangeReset, but public; pair with RecreateSetterFactory before
        /// tags are resolved again.
        /// </summary>
        public static void ReleaseSetterFactory()
        {
            s_SetterFactory = null;
        }

        public static void RecreateSetterFactory()
        {
            s_SetterFactory = new ControlSetterFactory(typeof(StatefullParticleEmitter));
        }

        /// <summary>
        /// Kept out of inlining and optimization so the static counter increment is always
        /// performed as a real call when VersionChangeInit runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            Frontend.VersionManager.ResetCounter++;
        }
    }
}
