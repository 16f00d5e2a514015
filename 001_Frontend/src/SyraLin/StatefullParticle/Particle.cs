using SyraLin.Math;

namespace SyraLin.StatefullParticle
{
	/// <summary>
	/// Holds per-particle state; particles are chained into lists through the Next index.
	/// </summary>
	internal struct Particle
	{
		public byte State; //Current state of the particle.

		/// <summary>
		/// The frames are bytes, so a frame number can only range from 0 to 255.
		/// </summary>
		public byte InitialFrame; //The frame of the particle at the time of spawn.
		public byte PreviousFrame; //The frame of the particle a frame ago.
		public byte CurrentFrame; //The current frame of the particle.

		public Vector3 EmitDirection; //Stores the look direction of the particle when being spawned
		public Vector3 Direction; //The current moving direction of the particle.
		public Vector3 Position; //The current position of the particle.

		public float Rotation; //The current rotation of the particle.
		public float RotationVelocity; //Current rotation per seconds.

		public float Age; //The current age of the particle, how old is it.
		public float LifeTime; //The total lifetime of the particle.
		/// <summary>
		/// Stores 1 / LifeTime, so a lifetime of 2 gives 0.5 and the age ratio becomes Age *
		/// InvLifeTime; a lifetime of zero gives no finite inverse.
		/// </summary>
		public float InvLifeTime; //Precalcualted inverse life
		public float Mass; //The mass of the particle.
		public float InitialSize; //The size of the particle at its creation.

		/// <summary>
		/// The index of the next particle in the same list; being a short, it can reach only 32767
		/// particles.
		/// </summary>
		public short Next;
	}
}
