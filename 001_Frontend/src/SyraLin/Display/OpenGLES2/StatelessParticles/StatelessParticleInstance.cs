/*
 * Stores every setting for one particle emitter as plain get/set properties: textures, transform
 * matrices, timing, path, emission, sprite-sheet and blending values. Settings arrive in one of
 * three ways: by assigning properties, by CopyFrom from another IStatelessParticle, or by
 * SetValueOfSlotTo with a slot number. Update passes the whole instance to the factory that
 * created it. Internal uppercase properties turn the current settings into small unsigned values,
 * and internal fields hold a current program and variant number next to them.
 */
using System;
using SyraLin.Display.OpenGLES2;
using SyraLin.Display.OpenGLES2.PipelineConfig;
using SyraLin.Display.Pipeline;
using Stateless = SyraLin.Display.OpenGLES2.StatelessParticles;
using SyraLin.Display;

namespace SyraLin.Display.OpenGLES2.StatelessParticles
{
	/// <summary>
	/// The constructor only accepts a StatelessParticleFactory, and Update casts the inherited
	/// m_Factory back to that type, so the two stay paired for the instance's lifetime.
	/// </summary>
	public class StatelessParticleInstance : Instance, IStatelessParticle, IPipelineConfiguration
    {
		/// <summary>
		/// Texture and ParamTexture have no slot number, so SetValueOfSlotTo cannot change them;
		/// they are set through these properties or CopyFrom, and TEXTUREALPHA and
		/// PARAMTEXTUREALPHA read them.
		/// </summary>
		private ITexture m_Texture;
		public ITexture Texture 
		{
			get { return m_Texture; }
			set  
			{
				m_Texture = value;
			}
		}
		
		private ITexture m_ParamTexture;
		public ITexture ParamTexture 
		{
			get { return m_ParamTexture; }
			set  
			{
				m_ParamTexture = value;
			}
		}

		/// <summary>
		/// Delegates the whole update to the owning factory with this instance as the argument and
		/// returns whatever bool the factory reports.
		/// </summary>
		public override bool Update()
		{
			return (m_Factory as Stateless.StatelessParticleFactory).Update(this);
		}

		private float m_PhaseTime;
		public float PhaseTime
		{
			get { return m_PhaseTime; }
			set
			{
				m_PhaseTime = value;
			}
		}
		
		private SyraLin.Math.Matrix m_WorldToClip;
		public SyraLin.Math.Matrix WorldToClip
		{
			get { return m_WorldToClip; }
			set
			{
				m_WorldToClip = value;
			}
		}

		private SyraLin.Math.Matrix m_Position;
		public SyraLin.Math.Matrix Position
		{
			get { return m_Position; }
			set
			{
				m_Position = value;
			}
		}
		
		/// <summary>
		/// Size is the only setting with a non-default starting value, (1, 1); every other field
		/// starts at zero, false or null until assigned.
		/// </summary>
		private SyraLin.Math.Vector2 m_Size = new SyraLin.Math.Vector2(1f, 1f);
		public SyraLin.Math.Vector2 Size
		{
			get { return m_Size; }
			set
			{
				m_Size = value;
			}
		}

		private SyraLin.Math.Vector4 m_WorldToViewZ;
		public SyraLin.Math.Vector4 WorldToViewZ
		{
			get { return m_WorldToViewZ; }
			set
			{
				m_WorldToViewZ = value;
			}
		}
		
		private bool m_DepthWrite;
		public bool DepthWrite
		{
			get { return m_DepthWrite; }
			set
			{
				m_DepthWrite = value;
			}
		}
		
		private float m_LifeTime;
		public float LifeTime
		{
			get { return m_LifeTime; }
			set
			{
				m_LifeTime = value;
			}
		}

		private SyraLin.Math.Vector4 m_DeltaPosition;
		public SyraLin.Math.Vector4 DeltaPosition
		{
			get { return m_DeltaPosition; }
			set
			{
				m_DeltaPosition = value;
			}
		}
		
		private SyraLin.Math.Vector4 m_DeltaAngle;
		public SyraLin.Math.Vector4 DeltaAngle
		{
			get { return m_DeltaAngle; }
			set
			{
				m_DeltaAngle = value;
			}
		}
		
		private SyraLin.Math.Vector3 m_TargetPosition;
		public SyraLin.Math.Vector3 TargetPosition
		{
			get { return m_TargetPosition; }
			set
			{
				m_TargetPosition = value;
			}
		}
		
		private float m_AlphaTestRef;
		public float AlphaTestRef
		{
			get { return m_AlphaTestRef; }
			set
			{
				m_AlphaTestRef = value;
			}
		}

		private int m_PathMode;
		public int PathMode
		{
			get { return m_PathMode; }
			set
			{
				m_PathMode = value;
			}
		}
		
		private int m_AlignMode;
		public int AlignMode
		{
			get { return m_AlignMode; }
			set
			{
				m_AlignMode = value;
			}
		}
		
		private int m_Shape;
		public int Shape
		{
			get { return m_Shape; }
			set
			{
				m_Shape = value;
			}
		}
		
		/// <summary>
		/// Arrays are reference types, so PathData and ScaleSamples keep the caller's array itself,
		/// and later edits to that array are seen through this instance.
		/// </summary>
		private float[] m_PathData;
		public float[] PathData
		{
			get { return m_PathData; }
			set
			{
				m_PathData = value;
			}
		}
		
		private float[] m_ScaleSamples;
		public float[] ScaleSamples
		{
			get { return m_ScaleSamples; }
			set
			{
				m_ScaleSamples = value;
			}
		}

		private float m_Gravity;
		public float Gravity
		{
			get { return m_Gravity; }
			set
			{
				m_Gravity = value;
			}
		}

		private bool m_StopOnZeroVelocity;
		public bool StopOnZeroVelocity
		{
			get { return m_StopOnZeroVelocity; }
			set
			{
				m_StopOnZeroVelocity = value;
			}
		}

		private float m_Thickness;
		public float Thickness
		{
			get { return m_Thickness; }
			set
			{
				m_Thickness = value;
			}
		}

		private float m_FramesPerSecond;
		public float FramesPerSecond
		{
			get { return m_FramesPerSecond; }
			set
			{
				m_FramesPerSecond = value;
			}
		}
		
		/// <summary>
		/// Sprite columns and rows are floats, and their sum decides SPRITESHEET.
		/// </summary>
		private float m_SpriteColumns;
		public float SpriteColumns
		{
			get { return m_SpriteColumns; }
			set
			{
				m_SpriteColumns = value;
			}
		}

		private float m_SpriteRows;
		public float SpriteRows
		{
			get { return m_SpriteRows; }
			set
			{
				m_SpriteRows = value;
			}
		}

		private float m_InitialFrame;
		public float InitialFrame
		{
			get { return m_InitialFrame; }
			set
			{
				m_InitialFrame = value;
			}
		}

		private int m_AnimationMode;
		public int AnimationMode
		{
			get { return m_AnimationMode; }
			set
			{
				m_AnimationMode = value;
			}
		}

		private bool m_RandomFlipH;
		public bool RandomFlipH
		{
			get { return m_RandomFlipH; }
			set
			{
				m_RandomFlipH = value;
			}
		}

		private bool m_RandomFlipV;
		public bool RandomFlipV
		{
			get { return m_RandomFlipV; }
			set
			{
				m_RandomFlipV = value;
			}
		}
		
		private SyraLin.Math.Vector3 m_EmitterScale;
		public SyraLin.Math.Vector3 EmitterScale
		{
			get { return m_EmitterScale; }
			set
			{
				m_EmitterScale = value;
			}
		}

		private int m_Distribution;
		public int Distribution
		{
			get { return m_Distribution; }
			set
			{
				m_Distribution = value;
			}
		}

		private float m_Spread;
		public float Spread
		{
			get { return m_Spread; }
			set
			{
				m_Spread = value;
			}
		}

		private float m_ParticleCount;
		public float ParticleCount
		{
			get { return m_ParticleCount; }
			set
			{
				m_ParticleCount = value;
			}
		}

		private float m_Burst;
		public float Burst
		{
			get { return m_Burst; }
			set
			{
				m_Burst = value;
			}
		}

		private SyraLin.Math.Vector4 m_Color;
		public SyraLin.Math.Vector4 Color
		{
			get { return m_Color; }
			set
			{
				m_Color = value;
			}
		}

		private SyraLin.Math.Vector2 m_SizeRandomness;
		public SyraLin.Math.Vector2 SizeRandomness
		{
			get { return m_SizeRandomness; }
			set
			{
				m_SizeRandomness = value;
			}
		}

		private float m_LifeTimeRandomness;
		public float LifeTimeRandomness
		{
			get { return m_LifeTimeRandomness; }
			set
			{
				m_LifeTimeRandomness = value;
			}
		}		

		private int m_EmitterSpreadMode;
		public int EmitterSpreadMode
		{
			get { return m_EmitterSpreadMode; }
			set
			{
				m_EmitterSpreadMode = value;
			}
		}

		private bool m_SizeRandomnessKeepAspect;
		public bool SizeRandomnessKeepAspect
		{
			get { return m_SizeRandomnessKeepAspect; }
			set
			{
				m_SizeRandomnessKeepAspect = value;
			}
		}


		private bool m_IsBlendTargetEnabled;
		public bool IsBlendTargetEnabled
		{
			get { return m_IsBlendTargetEnabled; }
			set
			{
				m_IsBlendTargetEnabled = value;
			}
		}

		/// <summary>
		/// DestinationBlend has no slot and no derived uppercase flag, and only the non-compat
		/// branch of CopyFrom copies it.
		/// </summary>
		private BlendSource m_DestinationBlend;
		public BlendSource DestinationBlend
		{
			get { return m_DestinationBlend; }
			set
			{
				m_DestinationBlend = value;
			}
		}

		private float m_ClampMaxTime;
		public float ClampMaxTime
		{
			get { return m_ClampMaxTime; }
			set
			{
				m_ClampMaxTime = value;
			}
		}

		internal Stateless.StatelessParticleFactory.ProgramInformation m_CurrentProgram;
		/// <summary>
		/// Starts at 0xFFFFFFFF; nothing in this class assigns it or m_CurrentProgram afterwards.
		/// </summary>
		internal uint m_CurrentProgrammVariant = 0xFFFFFFFF;
		/// <summary>
		/// Yields 1 for any AlphaTestRef other than exactly 0.0f. For example, 0.5 gives 1, while
		/// 0.0 or -0.0 gives 0, because -0.0f compares equal to 0.0f.
		/// </summary>
		internal uint ALPHATEST { get { if (AlphaTestRef == 0.0f) return 0; return 1; } }
		/// <summary>
		/// These int-to-uint casts keep the bit pattern in an unchecked context, so a negative mode
		/// such as -1 becomes 0xFFFFFFFF rather than failing.
		/// </summary>
		internal uint SHAPE { get { return (uint)Shape; } }
		internal uint PATHMODE { get { return (uint)PathMode; } }
		internal uint ALIGNMODE { get { return (uint)AlignMode; } }
		/// <summary>
		/// Yields 1 only when columns plus rows exceed 2. For example, 1x1 gives 2 and yields 0,
		/// while 2x1 gives 3 and yields 1; fractional values count too, so 1.5 plus 1 yields 1.
		/// </summary>
		internal uint SPRITESHEET { get { if (SpriteColumns + SpriteRows > 2) return 1; return 0; } }
		internal uint RANDOMFLIPH { get { if (RandomFlipH) return 1; return 0; } }
		internal uint RANDOMFLIPV { get { if (RandomFlipV) return 1; return 0; } }
		internal uint ANIMATIONMODE {  get { return (uint)AnimationMode; } }
		internal uint DISTRIBUTION { get { return (uint)Distribution; } }
		internal uint DAMPENING { get { if (StopOnZeroVelocity) return 1; return 0; } }
		internal uint EMITTERSPREADMODE { get { return (uint)EmitterSpreadMode; } }
		internal uint SIZERANDOMNESSKEEPASPECT { get { if (SizeRandomnessKeepAspect) return 1; return 0; } }
		internal uint BLENDTARGET { get { if (IsBlendTargetEnabled) return 1; return 0; } }
		/// <summary>
		/// Evaluated on every read from the texture currently assigned, so replacing Texture or
		/// ParamTexture can change this value with no other call.
		/// </summary>
		internal uint TEXTUREALPHA { get { if (HasSeperatedAlpha(m_Texture)) return 1; return 0; } }
		internal uint PARAMTEXTUREALPHA { get { if (HasSeperatedAlpha(m_ParamTexture)) return 1; return 0; } }

		internal int m_Revision;
		
		public StatelessParticleInstance(Stateless.StatelessParticleFactory factory)
			: base(factory)
		{
		}
		
		/// <summary>
		/// Overwrites this instance's settings with those of source. Which copy routine runs
		/// depends on the global Frontend.Version.UseOldVersion flag at call time, and the two
		/// routines differ only in whether DestinationBlend is copied.
		/// </summary>
		public void CopyFrom(IStatelessParticle source)
		{
			// With the flag set, CopyFrom_Compat runs instead, and this instance's
			// DestinationBlend keeps its previous value.
			if(Frontend.Version.UseOldVersion)
			{
				CopyFrom_Compat(source);
			}
			else 
			{
				// Values are assigned through the public setters, in the same order as the
				// interface properties.
				Texture = source.Texture;
				ParamTexture = source.ParamTexture;
				PhaseTime = source.PhaseTime;
				WorldToClip = source.WorldToClip;
				Position = source.Position;
				Size = source.Size;
				WorldToViewZ = source.WorldToViewZ;
				DepthWrite = source.DepthWrite;
				LifeTime = source.LifeTime;
				DeltaPosition = source.DeltaPosition;
				DeltaAngle = source.DeltaAngle;
				TargetPosition = source.TargetPosition;
				AlphaTestRef = source.AlphaTestRef;
				PathMode = source.PathMode;
				AlignMode = source.AlignMode;
				Shape = source.Shape;
				// PathData and ScaleSamples are copied as references, so after the copy both
				// instances share the same two arrays.
				PathData = source.PathData;
				ScaleSamples = source.ScaleSamples;
				Gravity = source.Gravity;
				StopOnZeroVelocity = source.StopOnZeroVelocity;
				Thickness = source.Thickness;
				FramesPerSecond = source.FramesPerSecond;
				SpriteColumns = source.SpriteColumns;
				SpriteRows = source.SpriteRows;
				InitialFrame = source.InitialFrame;
				AnimationMode = source.AnimationMode;
				RandomFlipH = source.RandomFlipH;
				RandomFlipV = source.RandomFlipV;
				EmitterScale = source.EmitterScale;
				Distribution = source.Distribution;
				Spread = source.Spread;
				ParticleCount = source.ParticleCount;
				Burst = source.Burst;
				Color = source.Color;
				SizeRandomness = source.SizeRandomness;
				LifeTimeRandomness = source.LifeTimeRandomness;
				EmitterSpreadMode = source.EmitterSpreadMode;
				SizeRandomnessKeepAspect = source.SizeRandomnessKeepAspect;
				IsBlendTargetEnabled = source.IsBlendTargetEnabled;
				// Of the two copy routines, only this one copies DestinationBlend.
				DestinationBlend = source.DestinationBlend;
				ClampMaxTime = source.ClampMaxTime;
			}
		} // CopyFrom
		
		/// <summary>
		/// Writes one setting chosen by number. Slots 0 through 37 follow the property order of the
		/// class, skipping Texture, ParamTexture and DestinationBlend, and any other slot number is
		/// ignored without error. Fields are written directly, so a setter that later gains logic
		/// would be skipped here. Derived classes may override this method to handle more slots.
		/// </summary>
		public virtual void SetValueOfSlotTo(int slot, object value)
		{
			// Each case unboxes value to the field's exact type. A boxed double or int passed for
			// a float slot throws InvalidCastException, and null for a value-type slot throws
			// NullReferenceException; only slots 14 and 15 accept null.
			switch(slot)
			{
			case 0 : 
				// Slot 0 is PhaseTime, slot 1 is WorldToClip and slot 2 is Position, continuing in
				// declaration order.
				m_PhaseTime = (float)value;
				break;
			case 1 :
				m_WorldToClip = (SyraLin.Math.Matrix)value;
				break;
			case 2 : 
				m_Position = (SyraLin.Math.Matrix)value;
				break;
			case 3 : 
				m_Size = (SyraLin.Math.Vector2)value;
				break;
			case 4 :
				m_WorldToViewZ = (SyraLin.Math.Vector4)value;
				break;
			case 5 :
				m_DepthWrite = (bool)value;
				break;
			case 6 :
				m_LifeTime = (float)value;
				break;	
			case 7 :
				m_DeltaPosition = (SyraLin.Math.Vector4)value;
				break;	
			case 8 :
				m_DeltaAngle = (SyraLin.Math.Vector4)value;
				break;
			case 9 :
				m_TargetPosition = (SyraLin.Math.Vector3)value;
				break;
			case 10 : 
				m_AlphaTestRef = (float)value;
				break;
			case 11 : 
				m_PathMode = (int)value;
				break;
			case 12 : 
				m_AlignMode = (int)value;
				break;
			case 13 : 
				m_Shape = (int)value;
				break;
			case 14 : 
				// The array is stored by reference, just as the PathData setter stores it.
				m_PathData = (float[])value;
				break;
			case 15 : 
				m_ScaleSamples = (float[])value;
				break;
			case 16 :
				m_Gravity = (float)value;
				break;
			case 17 :
				m_StopOnZeroVelocity = (bool)value;
				break;
			case 18 :
				m_Thickness = (float)value;
				break;
			case 19 :
				m_FramesPerSecond = (float)value;
				break;
			case 20 :
				// Slots 20 and 21 change the inputs of SPRITESHEET, so that derived value follows
				// at once.
				m_SpriteColumns = (float)value;
				break;
			case 21 :
				m_SpriteRows = (float)value;
				break;
			case 22 :
				m_InitialFrame = (float)value;
				break;
			case 23 :
				m_AnimationMode = (int)value;
				break;
			case 24 :
				m_RandomFlipH = (bool)value;
				break;
			case 25 :
				m_RandomFlipV = (bool)value;
				break;
			case 26 :
				m_EmitterScale = (SyraLin.Math.Vector3)value;
				break;
			case 27 :
				m_Distribution = (int)value;
				break;
			case 28 :
				m_Spread = (float)value;
				break;
			case 29 :
				m_ParticleCount = (float)value;
				break;
			case 30 :
				m_Burst = (float)value;
				break;
			case 31 :
				m_Color = (SyraLin.Math.Vector4)value;
				break;
			case 32 :
				m_SizeRandomness = (SyraLin.Math.Vector2)value;
				break;
			case 33 :
				m_LifeTimeRandomness = (float)value;
				break;
			case 34 :
				m_EmitterSpreadMode = (int)value;
				break;
			case 35 :
				m_SizeRandomnessKeepAspect = (bool)value;
				break;
			case 36 :
				// Slot 36 is the last boolean; slot 37 (ClampMaxTime) is the highest slot number
				// handled.
				m_IsBlendTargetEnabled = (bool)value;
				break;
			case 37 :
				m_ClampMaxTime = (float)value;
				break;
			}
		} // SetValueOfSlotTo
		
		/// <summary>
		/// Copies the same settings as the main branch of CopyFrom in the same order, except
		/// DestinationBlend, which keeps this instance's current value.
		/// </summary>
		public void CopyFrom_Compat(IStatelessParticle source)
		{
			Texture = source.Texture;
			ParamTexture = source.ParamTexture;
			PhaseTime = source.PhaseTime;
			WorldToClip = source.WorldToClip;
			Position = source.Position;
			Size = source.Size;
			WorldToViewZ = source.WorldToViewZ;
			DepthWrite = source.DepthWrite;
			LifeTime = source.LifeTime;
			DeltaPosition = source.DeltaPosition;
			DeltaAngle = source.DeltaAngle;
			TargetPosition = source.TargetPosition;
			AlphaTestRef = source.AlphaTestRef;
			PathMode = source.PathMode;
			AlignMode = source.AlignMode;
			Shape = source.Shape;
			PathData = source.PathData;
			ScaleSamples = source.ScaleSamples;
			Gravity = source.Gravity;
			StopOnZeroVelocity = source.StopOnZeroVelocity;
			Thickness = source.Thickness;
			FramesPerSecond = source.FramesPerSecond;
			SpriteColumns = source.SpriteColumns;
			SpriteRows = source.SpriteRows;
			InitialFrame = source.InitialFrame;
			AnimationMode = source.AnimationMode;
			RandomFlipH = source.RandomFlipH;
			RandomFlipV = source.RandomFlipV;
			EmitterScale = source.EmitterScale;
			Distribution = source.Distribution;
			Spread = source.Spread;
			ParticleCount = source.ParticleCount;
			Burst = source.Burst;
			Color = source.Color;
			SizeRandomness = source.SizeRandomness;
			LifeTimeRandomness = source.LifeTimeRandomness;
			EmitterSpreadMode = source.EmitterSpreadMode;
			SizeRandomnessKeepAspect = source.SizeRandomnessKeepAspect;
			IsBlendTargetEnabled = source.IsBlendTargetEnabled;
			// The routine ends here with no DestinationBlend assignment.
			ClampMaxTime = source.ClampMaxTime;
		} // CopyFrom_Compat
    }
    
}
