/*
 * A fixed-step particle simulation over a pool of slots, kept as a free list through
 * Particle.Next. Update turns absolute time into 1/30 s steps. Each call runs at most 2 steps,
 * jumping ahead 120 steps when the gap exceeds that. Each step ages and moves live particles,
 * frees expired ones, rebuilds the bounding box, and then lets every registered emitter fill free
 * slots through AllocateParticleSlot. Colour, glow and size curves are looked up by normalized
 * age.
 */
using System;
using System.Collections.Generic;
using SyraLin.Math;

namespace SyraLin.StatefullParticle
{
	internal class ParticleSystem
	{
		protected float[] m_ScaleSamples;

		protected uint[] m_ColorSamples;

		protected uint[] m_EmissiveGlowSamples;

		protected int m_CurrentStep;

		protected uint m_MaxParticles;

		protected float m_Gravity;

		protected float m_Dampening;

		protected Particle[] m_Particles;

		protected int m_NextFreeParticle;

		protected int m_ActiveParticleCount;

		protected int m_LastUsedParticle;

		protected BoundingBox m_Box;

		protected readonly float m_TimePerStep = 0.033333335f;

		/// <summary>
		/// At most 2 steps per Update, so a slow frame catches up over several calls.
		/// </summary>
		protected readonly int m_MaxStepsPerUpdate = 2;

		protected readonly int m_MaxStepGap = 120;

		protected List<Emitter> m_Emitters = new List<Emitter>();

		public uint[] EmissiveGlowSamples
		{
			set
			{
				this.m_EmissiveGlowSamples = value;
			}
		}

		public uint[] ColorSamples
		{
			set
			{
				this.m_ColorSamples = value;
			}
		}

		public float[] ScaleSamples
		{
			set
			{
				this.m_ScaleSamples = value;
			}
		}

		public uint MaxParticles
		{
			set
			{
				if (this.m_MaxParticles == value)
				{
					return;
				}
				// Any change reallocates the pool with at least 1 slot and drops every live
				// particle. Setting the same value keeps the pool as it is.
				this.m_MaxParticles = System.Math.Max(1u, value);
				this.m_Particles = new Particle[this.m_MaxParticles];
				this.m_LastUsedParticle = 0;
				this.m_ActiveParticleCount = 0;
				this.m_NextFreeParticle = 0;
				// Chains the free list 0→1→…→n-1, with slot 0 as the head.
				for (int i = 0; i < this.m_Particles.Length - 1; i++)
				{
					this.m_Particles[i].Next = (short)(i + 1);
				}
				// The end of the free list is -1. Pools are assumed to be no larger
				// than a short can index.
				this.m_Particles[this.m_Particles.Length - 1].Next = -1;
			}
		}

		public float Gravity
		{
			set
			{
				this.m_Gravity = value;
			}
		}

		public float Dampening
		{
			set
			{
				this.m_Dampening = value;
			}
		}

		public BoundingBox BoundingBox
		{
			get
			{
				return this.m_Box;
			}
		}

		public float TimePerStep
		{
			get
			{
				return this.m_TimePerStep;
			}
		}

		internal Particle[] Particles
		{
			get
			{
				return this.m_Particles;
			}
		}

		internal bool HasParticles
		{
			get
			{
				return this.m_ActiveParticleCount > 0;
			}
		}

		public ParticleSystem()
		{
			this.MaxParticles = 100u;
		}

		public void AddEmitter(Emitter emitter)
		{
			this.m_Emitters.Add(emitter);
		}

		public void RemoveEmitter(Emitter emitter)
		{
			this.m_Emitters.Remove(emitter);
		}

		public void Start(float time)
		{
			// Aligns the step counter with the given time, so the first Update does not replay
			// steps from 0.
			this.m_CurrentStep = (int)(time / this.m_TimePerStep);
		}

		public void Update(float time)
		{
			int targetStep = (int)(time / this.m_TimePerStep);
			if (this.m_CurrentStep != targetStep)
			{
				// For example, current step 0 and target 300 jump to 120, then run 2 steps to
				// reach 122. If time moves backwards, no step runs.
				if (targetStep - this.m_CurrentStep > this.m_MaxStepGap)
				{
					this.m_CurrentStep += this.m_MaxStepGap;
				}
				int stepsLeft = this.m_MaxStepsPerUpdate;
				while (this.m_CurrentStep < targetStep)
				{
					this.m_CurrentStep++;
					this.UpdateActiveParticles();
					// Emitters run only while the pool has room.
					if (this.m_ActiveParticleCount < this.m_MaxParticles)
					{
						for (int i = 0; i < this.m_Emitters.Count; i++)
						{
							this.m_Emitters[i].Update(time);
						}
					}
					stepsLeft--;
					if (stepsLeft == 0)
					{
						break;
					}
				}
			}
		}

		internal bool CanEmit()
		{
			return this.m_ActiveParticleCount < this.m_MaxParticles;
		}

		public int AllocateParticleSlot()
		{
			// Pops the head of the free list, or returns -1 when the list is empty.
			// LastUsedParticle is a high-water mark that bounds the update scan.
			int nextFreeParticle = this.m_NextFreeParticle;
			if (this.m_NextFreeParticle != -1)
			{
				this.m_NextFreeParticle = this.m_Particles[this.m_NextFreeParticle].Next;
				this.m_ActiveParticleCount++;
				this.m_LastUsedParticle = System.Math.Max(nextFreeParticle, this.m_LastUsedParticle);
			}
			return nextFreeParticle;
		}

		protected void UpdateActiveParticles()
		{
			if (this.m_ActiveParticleCount != 0)
			{
				int lastUsedParticle = this.m_LastUsedParticle;
				float minX = float.MaxValue;
				float minY = float.MaxValue;
				float minZ = float.MaxValue;
				float maxX = float.MinValue;
				float maxY = float.MinValue;
				float maxZ = float.MinValue;
				float maxInitialSize = 0f;
				// Scans up to the high-water mark. Expired slots are pushed back onto the head of
				// the free list.
				for (int i = 0; i <= lastUsedParticle; i++)
				{
					if (this.m_Particles[i].State != 0)
					{
						this.UpdateParticle(ref this.m_Particles[i], this.m_TimePerStep);
						if (this.m_Particles[i].Age > this.m_Particles[i].LifeTime)
						{
							this.m_Particles[i].Next = (short)this.m_NextFreeParticle;
							this.m_Particles[i].State = 0;
							this.m_NextFreeParticle = i;
							this.m_ActiveParticleCount--;
							if (this.m_ActiveParticleCount == 0)
							{
								this.m_LastUsedParticle = 0;
								// When the last live particle dies the method returns early, and
								// m_Box keeps its previous value.
								return;
							}
						}
						else
						{
							if (this.m_Particles[i].InitialSize > maxInitialSize)
							{
								maxInitialSize = this.m_Particles[i].InitialSize;
							}
							float x = this.m_Particles[i].Position.X;
							if (x > maxX)
							{
								maxX = x;
							}
							if (x < minX)
							{
								minX = x;
							}
							float y = this.m_Particles[i].Position.Y;
							if (y > maxY)
							{
								maxY = y;
							}
							if (y < minY)
							{
								minY = y;
							}
							float z = this.m_Particles[i].Position.Z;
							if (z > maxZ)
							{
								maxZ = z;
							}
							if (z < minZ)
							{
								minZ = z;
							}
						}
					}
				}
				// maxInitialSize is never below 0, so each min moves down and each max moves up by
				// it. For example, minX 2 and size 0.5 give 1.5.
				minX = System.Math.Min(minX + maxInitialSize, minX - maxInitialSize);
				minY = System.Math.Min(minY + maxInitialSize, minY - maxInitialSize);
				minZ = System.Math.Min(minZ + maxInitialSize, minZ - maxInitialSize);
				maxX = System.Math.Max(maxX + maxInitialSize, maxX - maxInitialSize);
				maxY = System.Math.Max(maxY + maxInitialSize, maxY - maxInitialSize);
				maxZ = System.Math.Max(maxZ + maxInitialSize, maxZ - maxInitialSize);
				this.m_Box = new BoundingBox(new Vector3(minX, minY, minZ), new Vector3(maxX, maxY, maxZ));
			}
		}

		public void UpdateParticle(ref Particle particle, float _fTimePerStep)
		{
			particle.Age += _fTimePerStep;
			// For example, Mass 2 and Dampening 0.1 give a factor of 0.95. Gravity is subtracted
			// from Y once per call and is not scaled by the step time.
			float dampingFactor = 1f - 1f / particle.Mass * this.m_Dampening;
			particle.Direction.Y += -this.m_Gravity;
			particle.Direction.Multiply(dampingFactor);
			particle.Position.Add(particle.Direction * _fTimePerStep);
			// Keeps rotation in [0, 2π) even when the rotation velocity is negative.
			particle.Rotation = (particle.Rotation + particle.RotationVelocity * _fTimePerStep) % MathTools.TWO_PI;
			if (particle.Rotation < 0f)
			{
				particle.Rotation = MathTools.TWO_PI + particle.Rotation;
			}
		}

		internal uint GetParticleColor(float _fNormalizedAge)
		{
			return this.GetAnimationValue<uint>(_fNormalizedAge, this.m_ColorSamples, uint.MaxValue);
		}

		internal uint GetParticleEmissiveColor(float _fNormalizedAge)
		{
			return this.GetAnimationValue<uint>(_fNormalizedAge, this.m_EmissiveGlowSamples, 0u);
		}

		internal float GetParticleSize(float _fNormalizedAge)
		{
			return this.GetAnimationValue<float>(_fNormalizedAge, this.m_ScaleSamples, 1f);
		}

		private T GetAnimationValue<T>(float _fNormalizedAge, T[] _aValues, T _defaultValue)
		{
			T result;
			if (_aValues == null)
			{
				result = _defaultValue;
			}
			else
			{
				// For example, age 0.5 with 4 samples reads index 2. An age of 1 or more gives
				// index 4, which returns the default.
				float position = _fNormalizedAge * _aValues.Length;
				int index = (int)position;
				if (index >= _aValues.Length || index < 0)
				{
					result = _defaultValue;
				}
				else
				{
					result = _aValues[index];
				}
			}
			return result;
		}
	}
}
