using System;
using System.Collections.Generic;
using SyraLin.Math;

namespace SyraLin.StatefullParticle
{
	/// <summary>
	/// A fixed-step particle pool. Free slots form a linked list through Particle.Next.
	/// </summary>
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
				bool flag = this.m_MaxParticles == value;
				if (flag)
				{
					return;
				}
				// At least one slot. Resizing drops every live particle and rebuilds the free list
				// 0→1→…→n-1.
				this.m_MaxParticles = System.Math.Max(1u, value);
				this.m_Particles = new Particle[this.m_MaxParticles];
				this.m_LastUsedParticle = 0;
				this.m_ActiveParticleCount = 0;
				this.m_NextFreeParticle = 0;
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
			this.m_CurrentStep = (int)(time / this.m_TimePerStep);
		}

		public void Update(float time)
		{
			// Time is turned into whole 1/30 s steps. When the step count has not changed, nothing
			// happens.
			int num = (int)(time / this.m_TimePerStep);
			bool flag = this.m_CurrentStep == num;
			if (!flag)
			{
				// After a gap of more than 120 steps, 120 steps are skipped without simulation.
				bool flag2 = num - this.m_CurrentStep > this.m_MaxStepGap;
				if (flag2)
				{
					this.m_CurrentStep += this.m_MaxStepGap;
				}
				// At most 2 steps are simulated per call, so falling behind is caught up over
				// later frames.
				int num2 = this.m_MaxStepsPerUpdate;
				while (this.m_CurrentStep < num)
				{
					this.m_CurrentStep++;
					this.UpdateActiveParticles();
					bool flag3 = (long)this.m_ActiveParticleCount < (long)((ulong)this.m_MaxParticles);
					if (flag3)
					{
						for (int i = 0; i < this.m_Emitters.Count; i++)
						{
							this.m_Emitters[i].Update(time);
						}
					}
					num2--;
					bool flag4 = num2 == 0;
					if (flag4)
					{
						break;
					}
				}
			}
		}

		internal bool CanEmit()
		{
			return (long)this.m_ActiveParticleCount < (long)((ulong)this.m_MaxParticles);
		}

		public int AllocateParticleSlot()
		{
			int nextFreeParticle = this.m_NextFreeParticle;
			// Returns -1 only when the free list holds -1.
			bool flag = this.m_NextFreeParticle != -1;
			if (flag)
			{
				this.m_NextFreeParticle = (int)this.m_Particles[this.m_NextFreeParticle].Next;
				this.m_ActiveParticleCount++;
				this.m_LastUsedParticle = System.Math.Max(nextFreeParticle, this.m_LastUsedParticle);
			}
			return nextFreeParticle;
		}

		protected void UpdateActiveParticles()
		{
			bool flag = this.m_ActiveParticleCount == 0;
			if (!flag)
			{
				int num = 0;
				int num2 = this.m_LastUsedParticle;
				float num3 = 3.40282347E+38f;
				float num4 = 3.40282347E+38f;
				float num5 = 3.40282347E+38f;
				float num6 = -3.40282347E+38f;
				float num7 = -3.40282347E+38f;
				float num8 = -3.40282347E+38f;
				float num9 = 0f;
				// Every slot up to the highest ever used is scanned. Free slots have State 0 and
				// are skipped.
				for (int i = num; i <= num2; i++)
				{
					bool flag2 = this.m_Particles[i].State == 0;
					if (!flag2)
					{
						this.UpdateParticle(ref this.m_Particles[i], this.m_TimePerStep);
						bool flag3 = this.m_Particles[i].Age > this.m_Particles[i].LifeTime;
						if (flag3)
						{
							// An expired particle goes to the head of the free list.
							this.m_Particles[i].Next = (short)this.m_NextFreeParticle;
							this.m_Particles[i].State = 0;
							this.m_NextFreeParticle = i;
							this.m_ActiveParticleCount--;
							bool flag4 = this.m_ActiveParticleCount == 0;
							if (flag4)
							{
								this.m_LastUsedParticle = 0;
								return;
							}
						}
						else
						{
							bool flag5 = this.m_Particles[i].InitialSize > num9;
							if (flag5)
							{
								num9 = this.m_Particles[i].InitialSize;
							}
							float x = this.m_Particles[i].Position.X;
							bool flag6 = x > num6;
							if (flag6)
							{
								num6 = x;
							}
							bool flag7 = x < num3;
							if (flag7)
							{
								num3 = x;
							}
							float y = this.m_Particles[i].Position.Y;
							bool flag8 = y > num7;
							if (flag8)
							{
								num7 = y;
							}
							bool flag9 = y < num4;
							if (flag9)
							{
								num4 = y;
							}
							float z = this.m_Particles[i].Position.Z;
							bool flag10 = z > num8;
							if (flag10)
							{
								num8 = z;
							}
							bool flag11 = z < num5;
							if (flag11)
							{
								num5 = z;
							}
						}
					}
				}
				// The box is grown by the largest starting size on each side.
				num3 = System.Math.Min(num3 + num9, num3 - num9);
				num4 = System.Math.Min(num4 + num9, num4 - num9);
				num5 = System.Math.Min(num5 + num9, num5 - num9);
				num6 = System.Math.Max(num6 + num9, num6 - num9);
				num7 = System.Math.Max(num7 + num9, num7 - num9);
				num8 = System.Math.Max(num8 + num9, num8 - num9);
				this.m_Box = new BoundingBox(new Vector3(num3, num4, num5), new Vector3(num6, num7, num8));
			}
		}

		public void UpdateParticle(ref Particle particle, float _fTimePerStep)
		{
			particle.Age += _fTimePerStep;
			// Damping scales with 1/Mass. For example, mass 2 and damping 0.1 keeps 0.95 of the
			// speed per step.
			float num = 1f - 1f / particle.Mass * this.m_Dampening;
			// Gravity is taken off the velocity once per call, whatever the step length.
			particle.Direction.Y += -this.m_Gravity;
			particle.Direction.Multiply(num);
			particle.Position.Add(particle.Direction * _fTimePerStep);
			// Rotation is kept in [0, 2π).
			particle.Rotation = (particle.Rotation + particle.RotationVelocity * _fTimePerStep) % 6.28318548f;
			bool flag = particle.Rotation < 0f;
			if (flag)
			{
				particle.Rotation = 6.28318548f + particle.Rotation;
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
			bool flag = _aValues == null;
			T result;
			if (flag)
			{
				result = _defaultValue;
			}
			else
			{
				// The age is mapped to a sample index. For example, an age of 0.5 over 8 samples
				// gives index 4. Ages at or above 1, or below 0, give the default.
				float num = _fNormalizedAge * (float)_aValues.Length;
				int num2 = (int)num;
				bool flag2 = num2 >= _aValues.Length || num2 < 0;
				if (flag2)
				{
					result = _defaultValue;
				}
				else
				{
					result = _aValues[num2];
				}
			}
			return result;
		}
	}
}
