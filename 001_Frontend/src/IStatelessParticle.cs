/*
 * Pipeline configuration for stateless particles. It covers textures, a phase time and lifetime,
 * motion along a path with gravity, sprite-sheet animation, emitter shape, spread and
 * distribution, count and burst, color, randomness for size and lifetime, and blend and depth
 * settings. CopyFrom takes another instance of the same interface as its source.
 */
using SyraLin.Math;
using SyraLin.Display;
using SyraLin.Display.Pipeline;

public interface IStatelessParticle : IPipelineConfiguration
{
	// Properties
	ITexture Texture { get; set; }
	ITexture ParamTexture { get; set; }
	float PhaseTime { get; set; }
	Matrix WorldToClip { get; set; }
	Matrix Position { get; set; }
	Vector2 Size { get; set; }
	Vector4 WorldToViewZ { get; set; }
	bool DepthWrite { get; set; }
	float LifeTime { get; set; }
	Vector4 DeltaPosition { get; set; }
	Vector4 DeltaAngle { get; set; }
	Vector3 TargetPosition { get; set; }
	float AlphaTestRef { get; set; }
	/// <summary>
	/// Path, alignment and shape modes are plain ints, so the type does not constrain their range.
	/// </summary>
	int PathMode { get; set; }
	int AlignMode { get; set; }
	int Shape { get; set; }
	/// <summary>
	/// Path and scale samples are float arrays, so the type does not fix their lengths.
	/// </summary>
	float[] PathData { get; set; }
	float[] ScaleSamples { get; set; }
	float Gravity { get; set; }
	bool StopOnZeroVelocity { get; set; }
	float Thickness { get; set; }
	float FramesPerSecond { get; set; }
	float SpriteColumns { get; set; }
	float SpriteRows { get; set; }
	float InitialFrame { get; set; }
	int AnimationMode { get; set; }
	bool RandomFlipH { get; set; }
	bool RandomFlipV { get; set; }
	Vector3 EmitterScale { get; set; }
	int Distribution { get; set; }
	float Spread { get; set; }
	/// <summary>
	/// Particle count and burst are floats, not ints, so fractional values are accepted.
	/// </summary>
	float ParticleCount { get; set; }
	float Burst { get; set; }
	Vector4 Color { get; set; }
	Vector2 SizeRandomness { get; set; }
	float LifeTimeRandomness { get; set; }
	int EmitterSpreadMode { get; set; }
	bool SizeRandomnessKeepAspect { get; set; }
	bool IsBlendTargetEnabled { get; set; }
	/// <summary>
	/// Only the destination blend is configurable here, typed as a BlendSource.
	/// </summary>
	BlendSource DestinationBlend { get; set; }
	float ClampMaxTime { get; set; }

	// Methods
	void CopyFrom(IStatelessParticle source);
}
