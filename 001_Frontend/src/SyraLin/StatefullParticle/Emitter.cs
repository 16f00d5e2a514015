/*
 * Spawns particles into the pool of the ParticleSystem it is attached to. The ParticleSystem
 * setter registers the emitter with a system. That system's Update calls Emitter.Update once per
 * step, and each call runs BeginEmit, then DoEmit while the pool has room and ShouldEmit agrees,
 * then EndEmit. In Seconds mode a time budget per step is spent on randomized intervals. In Meters
 * mode particles are spaced by distance along the path of Coordinates, with position, rotation and
 * scale stepped between the last emit pose and the current one. Emit fills one slot with
 * randomized values and lets OnEmit adjust the particle.
 */
using System;
using SyraLin.Math;

namespace SyraLin.StatefullParticle
{
	public class Emitter
	{
		private ParticleSystem mSystem;

		/// <summary>
		/// The default horizontal opening angle is a full turn, 2π radians.
		/// </summary>
		protected float m_OpeningAngleH = (float)(System.Math.PI * 2.0);

		protected float m_OpeningAngleV = 1f;

		protected float m_InitVelocity = 0.1f;

		protected float m_InitVelVariation = 0.5f;

		protected float m_LifeTimeVariation = 0.5f;

		protected float m_LifeTime = 1f;

		/// <summary>
		/// The base spacing between emits: seconds in Seconds mode, distance in Meters mode. At
		/// 0.03 in Seconds mode that is about 33 emits per second with no variation.
		/// </summary>
		protected float m_InvEmitRate = 0.03f;

		/// <summary>
		/// The interval is InvEmitRate * (1 + r * variation) with r in [0,1). This is only applied
		/// in Seconds mode.
		/// </summary>
		protected float m_EmitRateVariation;

		protected float m_InitMass = 1f;

		protected float m_InitMassVariation;

		protected float m_InitSize = 0.1f;

		protected float m_InitSizeVariation;

		protected float m_StartRotation;

		protected float m_StartRotationVariation;

		protected float m_EndRotation;

		protected float m_EndRotationVariation;

		protected Vector3 m_EmitterScale = new Vector3(1f, 1f, 1f);

		protected EEmitterShape m_EmitterShape;

		protected EEmitterType m_EmitterType;

		protected float m_Thickness = 0.1f;

		protected float m_EmitterShapeAngleH = (float)(System.Math.PI * 2.0);

		protected float m_EmitterShapeAngleV = (float)(System.Math.PI * 2.0);

		protected bool m_Active;

		/// <summary>
		/// Every EmitterEmitterQuota-th emit passes this index to Emit; all other emits pass 0.
		/// </summary>
		protected int m_EmitterEmitterIndex;

		protected int m_EmitterEmitterQuota;

		protected float m_InheritVelocity;

		protected int m_EmitterEmitterCounter;

		protected Matrix m_Coordinates = Matrix.Identity;

		/// <summary>
		/// The wait still left before the next Seconds emit, carried from one step into the next.
		/// Emit also advances each new particle by this much.
		/// </summary>
		protected float m_TimeToNextEmit;

		protected Random m_Random = new Random();

		private EEmissionUnit m_EmissionUnit;

		/// <summary>
		/// The time budget left in the current step. Emits continue while it is above 0.
		/// </summary>
		private float m_fDeltaEmit;

		/// <summary>
		/// When set, the next Meters BeginEmit snaps the last pose to the current one, so the path
		/// covered while inactive or before the first step emits nothing.
		/// </summary>
		private bool m_bDirty = true;

		private bool m_bEmitted;

		private Vector3 m_LastEmitPosition;

		private Quaternion m_LastEmitRotation;

		private Vector3 m_LastEmitScale;

		private Vector3 m_CurrentEmitPosition;

		private Quaternion m_CurrentEmitRotation;

		private Vector3 m_CurrentEmitScale;

		private Vector3 m_DeltaEmitPosition;

		private Quaternion m_DeltaEmitRotation;

		private Vector3 m_DeltaEmitScale;

		/// <summary>
		/// The fractional number of spacings between the last and current position. It divides the
		/// scale change.
		/// </summary>
		private float m_fEmitCount;

		private int m_iSeed;

		/// <summary>
		/// Receives the fully initialised particle and returns the one to store, before the initial
		/// advance.
		/// </summary>
		internal Func<Particle, Particle> OnEmit;

		/// <summary>
		/// Deactivating also marks the emitter dirty, so a reactivated Meters emitter starts from
		/// its pose at that time.
		/// </summary>
		public bool Active
		{
			set
			{
				this.m_Active = value;
				if (!this.m_Active)
				{
					this.m_bDirty = true;
				}
			}
		}

		public float OpeningAngleH
		{
			set
			{
				this.m_OpeningAngleH = value;
			}
		}

		public float OpeningAngleV
		{
			set
			{
				this.m_OpeningAngleV = value;
			}
		}

		public float InitVelocity
		{
			set
			{
				this.m_InitVelocity = value;
			}
		}

		public float InitVelVariation
		{
			set
			{
				this.m_InitVelVariation = value;
			}
		}

		public float LifeTimeVariation
		{
			set
			{
				this.m_LifeTimeVariation = value;
			}
		}

		public float LifeTime
		{
			set
			{
				this.m_LifeTime = value;
			}
		}

		public float InvEmitRate
		{
			set
			{
				this.m_InvEmitRate = value;
			}
		}

		public float EmitRateVariation
		{
			set
			{
				this.m_EmitRateVariation = value;
			}
		}

		public float InitMass
		{
			set
			{
				this.m_InitMass = value;
			}
		}

		public float InitMassVariation
		{
			set
			{
				this.m_InitMassVariation = value;
			}
		}

		public float InitSize
		{
			set
			{
				this.m_InitSize = value;
			}
		}

		public float InitSizeVariation
		{
			set
			{
				this.m_InitSizeVariation = value;
			}
		}

		public float StartRotation
		{
			set
			{
				this.m_StartRotation = value;
			}
		}

		public float StartRotationVariation
		{
			set
			{
				this.m_StartRotationVariation = value;
			}
		}

		public float EndRotation
		{
			set
			{
				this.m_EndRotation = value;
			}
		}

		public float EndRotationVariation
		{
			set
			{
				this.m_EndRotationVariation = value;
			}
		}

		public Vector3 EmitterScale
		{
			set
			{
				this.m_EmitterScale = value;
			}
		}

		public EEmissionUnit EmissionUnit
		{
			set
			{
				this.m_EmissionUnit = value;
			}
		}

		public EEmitterShape EmitterShape
		{
			set
			{
				this.m_EmitterShape = value;
			}
		}

		public EEmitterType EmitterType
		{
			set
			{
				this.m_EmitterType = value;
			}
		}

		public float Thickness
		{
			set
			{
				this.m_Thickness = value;
			}
		}

		public float EmitterShapeAngleH
		{
			set
			{
				this.m_EmitterShapeAngleH = value;
			}
		}

		public float EmitterShapeAngleV
		{
			set
			{
				this.m_EmitterShapeAngleV = value;
			}
		}

		public int EmitterEmitterIndex
		{
			set
			{
				this.m_EmitterEmitterIndex = value;
			}
		}

		public int EmitterEmitterQuota
		{
			set
			{
				this.m_EmitterEmitterQuota = value;
			}
		}

		public Matrix Coordinates
		{
			set
			{
				this.m_Coordinates = value;
			}
		}

		/// <summary>
		/// A negative seed is stored as -1 and seeds from the clock ticks cut to int. Seeds of 0 or
		/// more repeat the same sequence. Each set replaces the generator, so the sequence
		/// restarts.
		/// </summary>
		public int Seed
		{
			set
			{
				if (value < 0)
				{
					this.m_iSeed = -1;
				}
				else
				{
					this.m_iSeed = value;
				}
				this.m_Random = new Random((this.m_iSeed >= 0) ? this.m_iSeed : ((int)DateTime.Now.Ticks));
			}
		}

		/// <summary>
		/// Moves the emitter from its old system's list to the new one. The same value does
		/// nothing, and null only detaches.
		/// </summary>
		internal ParticleSystem ParticleSystem
		{
			set
			{
				if (this.mSystem != value)
				{
					if (this.mSystem != null)
					{
						this.mSystem.RemoveEmitter(this);
					}
					this.mSystem = value;
					if (this.mSystem != null)
					{
						this.mSystem.AddEmitter(this);
					}
				}
			}
		}

		internal Emitter()
		{
		}

		public void Dispose()
		{
			this.ParticleSystem = null;
		}

		/// <summary>
		/// Update relies on mSystem being set. The loop ends once the pool is full or ShouldEmit
		/// returns false.
		/// </summary>
		internal void Update(float time)
		{
			if (this.m_Active)
			{
				this.BeginEmit();
				while (this.mSystem.CanEmit() && this.ShouldEmit())
				{
					this.DoEmit();
				}
				this.EndEmit();
			}
		}

		private bool ShouldEmit()
		{
			switch (this.m_EmissionUnit)
			{
			case EEmissionUnit.Seconds:
				return this.m_fDeltaEmit > 0f;
			case EEmissionUnit.Meters:
				// DoEmit moves the last position one spacing toward the current one. For example,
				// a distance of 0.1 with spacing 0.03 emits 3 times, leaving a gap of 0.01 that
				// stops the loop.
				return Vector3.Distance(this.m_CurrentEmitPosition, this.m_LastEmitPosition) > this.m_InvEmitRate;
			default:
				return false;
			}
		}

		private void BeginEmit()
		{
			switch (this.m_EmissionUnit)
			{
			case EEmissionUnit.Seconds:
				// The budget is the step length minus the wait carried over. For example, 0.0333 -
				// 0.01 gives 0.0233 seconds in which to emit.
				this.m_fDeltaEmit = this.mSystem.TimePerStep - this.m_TimeToNextEmit;
				break;
			case EEmissionUnit.Meters:
			{
				Matrix.Decompose(this.m_Coordinates, out this.m_CurrentEmitScale, out this.m_CurrentEmitRotation, out this.m_CurrentEmitPosition);
				if (this.m_bDirty)
				{
					this.m_fEmitCount = 0f;
					this.m_LastEmitScale = this.m_CurrentEmitScale;
					this.m_LastEmitRotation = this.m_CurrentEmitRotation;
					this.m_LastEmitPosition = this.m_CurrentEmitPosition;
					this.m_DeltaEmitPosition = default(Vector3);
					this.m_DeltaEmitRotation = new Quaternion(0f, 0f, 0f, 0f);
					this.m_DeltaEmitScale = default(Vector3);
				}
				else
				{
					// For example, a distance of 0.1 with spacing 0.03 gives an emit count of
					// about 3.33 and 3 whole spacings. The position moves by 0.03 along the path,
					// rotation by one third of the turn, and scale by the change divided by 3.33.
					this.m_fEmitCount = Vector3.Distance(this.m_LastEmitPosition, this.m_CurrentEmitPosition) / this.m_InvEmitRate;
					int wholeSpacings = (int)(Vector3.Distance(this.m_LastEmitPosition, this.m_CurrentEmitPosition) / this.m_InvEmitRate);
					if (wholeSpacings != 0)
					{
						this.m_DeltaEmitPosition = Vector3.Normalize(this.m_CurrentEmitPosition - this.m_LastEmitPosition) * this.m_InvEmitRate;
						// The rotation step is a raw quaternion difference added on each emit.
						// DoEmit normalizes the sum before building the matrix.
						this.m_DeltaEmitRotation = Quaternion.Lerp(this.m_LastEmitRotation, this.m_CurrentEmitRotation, 1f / wholeSpacings) - this.m_LastEmitRotation;
						this.m_DeltaEmitScale = (this.m_CurrentEmitScale - this.m_LastEmitScale) / this.m_fEmitCount;
					}
					else
					{
						this.m_DeltaEmitPosition = default(Vector3);
						this.m_DeltaEmitRotation = new Quaternion(0f, 0f, 0f, 0f);
						this.m_DeltaEmitScale = default(Vector3);
					}
				}
				break;
				}
			}
			// Cleared after every BeginEmit, so the snap happens only once per activation.
			this.m_bDirty = false;
		}

		private void DoEmit()
		{
			bool useEmitterIndex = false;
			if (this.m_EmitterEmitterQuota > 0)
			{
				this.m_EmitterEmitterCounter++;
				if (this.m_EmitterEmitterCounter >= this.m_EmitterEmitterQuota)
				{
					this.m_EmitterEmitterCounter = 0;
					useEmitterIndex = true;
				}
			}
			// Seconds mode emits every particle of a step at the current Coordinates. Meters mode
			// builds the matrix from the stepped pose.
			Matrix matrix = this.m_Coordinates;
			if (this.m_EmissionUnit == EEmissionUnit.Meters)
			{
				this.m_LastEmitPosition += this.m_DeltaEmitPosition;
				this.m_LastEmitRotation += this.m_DeltaEmitRotation;
				this.m_LastEmitScale += this.m_DeltaEmitScale;
				matrix = Matrix.FromScaleQuaternionTranslation(this.m_LastEmitScale, this.m_LastEmitRotation.Normalized, this.m_LastEmitPosition);
			}
			this.m_bEmitted = true;
			if (useEmitterIndex)
			{
				this.m_bEmitted = this.Emit(matrix, this.m_EmitterEmitterIndex);
			}
			else
			{
				this.m_bEmitted = this.Emit(matrix, 0);
			}
			if (this.m_EmissionUnit == EEmissionUnit.Seconds)
			{
				// A failed emit (no slot, or a template emitter) zeroes the budget. Subtracting
				// the next interval then makes it negative and ends the loop.
				if (!this.m_bEmitted)
				{
					this.m_fDeltaEmit = 0f;
				}
				// For example, InvEmitRate 0.03, variation 0.5 and r 0.4 give a next interval of
				// 0.03 + 0.4 * 0.03 * 0.5 = 0.036.
				this.m_TimeToNextEmit = this.m_InvEmitRate + (float)this.m_Random.NextDouble() * this.m_InvEmitRate * this.m_EmitRateVariation;
				this.m_fDeltaEmit -= this.m_TimeToNextEmit;
			}
		}

		private void EndEmit()
		{
			switch (this.m_EmissionUnit)
			{
			case EEmissionUnit.Seconds:
				// A positive leftover budget means the loop stopped because the pool was full, and
				// it is dropped. A negative one, for example -0.01, becomes a wait of 0.01 into
				// the next step.
				if (this.m_fDeltaEmit > 0f)
				{
					this.m_fDeltaEmit = 0f;
				}
				this.m_TimeToNextEmit = -this.m_fDeltaEmit;
				break;
			case EEmissionUnit.Meters:
				// Rotation and scale snap to the current pose. Position keeps its stepped value,
				// so the distance not yet emitted carries over to the next step.
				this.m_LastEmitRotation = this.m_CurrentEmitRotation;
				this.m_LastEmitScale = this.m_CurrentEmitScale;
				break;
			}
		}

		private bool Emit(Matrix position, int emitterId)
		{
			bool result;
			if (this.m_EmitterType == EEmitterType.EmittedEmitterTemplate)
			{
				result = false;
			}
			else
			{
				// -1 means the free list is empty, so no particle is made.
				int slot = this.mSystem.AllocateParticleSlot();
				if (slot == -1)
				{
					result = false;
				}
				else
				{
					Vector3 right = default(Vector3);
					Vector3 normalized = new Vector3(0f, 1f, 0f);
					// Shapes other than Point rotate the unit Y offset by random angles, and
					// SolidSphere also scales it by a random radius in [0,1). Point instead picks
					// a random offset in the unit cube [0,1)^3.
					if (this.m_EmitterShape != EEmitterShape.Point)
					{
						float angle = (float)this.m_Random.NextDouble() * this.m_EmitterShapeAngleH;
						Matrix matrix = Matrix.FromRotationX(angle);
						if (this.m_EmitterShape != EEmitterShape.Ring)
						{
							float angle2 = (float)this.m_Random.NextDouble() * this.m_EmitterShapeAngleV;
							matrix *= Matrix.FromRotationY(angle2);
						}
						float radius = 1f;
						if (this.m_EmitterShape == EEmitterShape.SolidSphere)
						{
							radius = (float)this.m_Random.NextDouble();
						}
						if (this.m_EmitterShape == EEmitterShape.Ring)
						{
							// Ring replaces the matrix with a rotation about Y by the same angle.
							// It takes the rotated X axis and adds up to m_Thickness along Y, spun
							// by a random Z angle.
							matrix = Matrix.FromRotationY(angle);
							right = Vector3.Transform(new Vector3(1f, 0f, 0f), matrix);
							float angle3 = (float)this.m_Random.NextDouble() * 2f * (float)System.Math.PI;
							Matrix thicknessRotation = matrix * Matrix.FromRotationZ(angle3);
							right += Vector3.Transform(new Vector3(0f, this.m_Thickness * (float)this.m_Random.NextDouble(), 0f), thicknessRotation);
						}
						else
						{
							right += Vector3.Transform(new Vector3(0f, radius, 0f), matrix);
						}
					}
					else
					{
						right = new Vector3((float)this.m_Random.NextDouble(), (float)this.m_Random.NextDouble(), (float)this.m_Random.NextDouble());
					}
					Particle particle = this.mSystem.Particles[slot];
					right *= this.m_EmitterScale;
					// Setting bit 128 makes State non-zero, which the system's update loop treats
					// as a live slot.
					particle.State |= 128;
					particle.Position = Vector3.Transform(right, position);
					// The local up vector is tilted within ±half of each opening angle. With
					// OpeningAngleH = 2π the tilt is anywhere in ±π.
					float angle4 = ((float)this.m_Random.NextDouble() - 0.5f) * this.m_OpeningAngleH;
					float angle5 = ((float)this.m_Random.NextDouble() - 0.5f) * this.m_OpeningAngleV;
					Matrix openingRotation = Matrix.FromRotationX(angle4) * Matrix.FromRotationY(angle5);
					Vector3 u = Vector3.Transform(normalized, openingRotation);
					Vector3 v = right + u;
					Vector3 position2 = Vector3.Transform(v, position);
					// Offset and offset + tilt are both transformed by the emit matrix. Their
					// difference keeps the matrix's rotation and scale but drops its translation.
					particle.Direction = position2 - particle.Position;
					particle.EmitDirection = particle.Direction;
					// Speed is InitVelocity * (1 + r * InitVelVariation) + m_InheritVelocity. It
					// multiplies the direction after EmitDirection has been saved.
					particle.Direction *= this.m_InitVelocity + (float)this.m_Random.NextDouble() * this.m_InitVelocity * this.m_InitVelVariation + this.m_InheritVelocity;
					particle.Age = 0f;
					// For example, LifeTime 1 with variation 0.5 gives a lifetime in [1, 1.5).
					particle.LifeTime = this.m_LifeTime + (float)this.m_Random.NextDouble() * this.m_LifeTime * this.m_LifeTimeVariation;
					particle.InvLifeTime = 1f / particle.LifeTime;
					particle.Mass = this.m_InitMass + (float)this.m_Random.NextDouble() * this.m_InitMass * this.m_InitMassVariation;
					particle.InitialSize = this.m_InitSize + (float)this.m_Random.NextDouble() * this.m_InitSize * this.m_InitSizeVariation;
					particle.Rotation = this.m_StartRotation + this.m_StartRotationVariation * (2f * (float)this.m_Random.NextDouble() - 1f);
					// The end rotation, plus or minus its variation, is spread over the lifetime.
					// The particle therefore turns by about EndRotation over its life.
					particle.RotationVelocity = (this.m_EndRotation + this.m_EndRotationVariation * (2f * (float)this.m_Random.NextDouble() - 1f)) * particle.InvLifeTime;
					if (this.OnEmit != null)
					{
						particle = this.OnEmit(particle);
					}
					// The particle is advanced by the current m_TimeToNextEmit and then stored
					// back into its slot.
					this.mSystem.UpdateParticle(ref particle, this.m_TimeToNextEmit);
					this.mSystem.Particles[slot] = particle;
					result = true;
				}
			}
			return result;
		}
	}
}
