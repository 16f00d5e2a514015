/*
 * Precomputes CRC32 hashes of fixed names (animation clips, effect phases, effect parameters,
 * color-transfer flags and the sound node) and keeps them in static fields, so other code can
 * match these names by uint key. The static constructor and InitializeStatics compute the same set
 * of values, while ResetStatics sets the nested instances to null and the uint fields to 0. The
 * VersionChange hooks tie these together: Reset clears everything, Restart rebuilds it, and Init
 * only bumps the reset counter. Between a reset and the next InitializeStatics, reading Animation,
 * Effect or EffectParameter yields null, and the other fields read 0. The nested Scene class is
 * separate from the hashes and holds fixed integer slot positions.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SyraLin.Math.Base;

namespace Frontend
{
	public static class CRCs
	{
		/// <summary>
		/// Holds 0 until the static constructor runs and again after ResetStatics, so a 0 here
		/// means the hashes are not currently loaded.
		/// </summary>
		public static uint EnableColorTransfer = 0u;

		public static uint ColorTransferRed = 0u;

		public static uint ColorTransferGreen = 0u;

		public static uint ColorTransferBlue = 0u;

		public static uint SoundNode = 0u;

		/// <summary>
		/// Replaced by a new instance on each InitializeStatics call, so a reference cached by a
		/// caller keeps pointing at the older object.
		/// </summary>
		public static CRCs.AnimationCRCs Animation;

		public static CRCs.EffectCRCs Effect;

		public static CRCs.EffectParameterCRCs EffectParameter;

		/// <summary>
		/// Computes exactly the same values as InitializeStatics, so adding a new hash means adding
		/// it in both places and also clearing it in ResetStatics.
		/// </summary>
		static CRCs()
		{
			CRCs.Animation = new CRCs.AnimationCRCs();
			CRCs.Effect = new CRCs.EffectCRCs();
			CRCs.EffectParameter = new CRCs.EffectParameterCRCs();
			CRCs.EnableColorTransfer = Crc32.FromString("EnableColorTransfer");
			CRCs.ColorTransferRed = Crc32.FromString("ColorTransferRed");
			CRCs.ColorTransferGreen = Crc32.FromString("ColorTransferGreen");
			CRCs.ColorTransferBlue = Crc32.FromString("ColorTransferBlue");
			CRCs.SoundNode = Crc32.FromString("Sound");
		}

		/// <summary>
		/// Clears fields in the reverse order of initialization. Afterwards any dereference of
		/// Animation, Effect or EffectParameter throws NullReferenceException until
		/// InitializeStatics runs.
		/// </summary>
		public static void ResetStatics()
		{
			CRCs.EffectParameter = null;
			CRCs.Effect = null;
			CRCs.Animation = null;
			CRCs.SoundNode = 0u;
			CRCs.ColorTransferBlue = 0u;
			CRCs.ColorTransferGreen = 0u;
			CRCs.ColorTransferRed = 0u;
			CRCs.EnableColorTransfer = 0u;
		}

		/// <summary>
		/// Builds fresh nested instances and rehashes the same strings. It can be called
		/// repeatedly, and each call replaces the previous objects.
		/// </summary>
		public static void InitializeStatics()
		{
			CRCs.Animation = new CRCs.AnimationCRCs();
			CRCs.Effect = new CRCs.EffectCRCs();
			CRCs.EffectParameter = new CRCs.EffectParameterCRCs();
			CRCs.EnableColorTransfer = Crc32.FromString("EnableColorTransfer");
			CRCs.ColorTransferRed = Crc32.FromString("ColorTransferRed");
			CRCs.ColorTransferGreen = Crc32.FromString("ColorTransferGreen");
			CRCs.ColorTransferBlue = Crc32.FromString("ColorTransferBlue");
			CRCs.SoundNode = Crc32.FromString("Sound");
		}

		/// <summary>
		/// NoInlining and NoOptimization keep this as its own call that the JIT neither inlines nor
		/// optimizes. Its only effect is to add 1 to the shared VersionManager.ResetCounter.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		public static void IncrementResetCounter()
		{
			VersionManager.ResetCounter += 1u;
		}

		/// <summary>
		/// Scene data slots: the position of each entry in the scene data layout the views set
		/// (Scene.SetDataLayout), in that order.
		/// </summary>
		public static class Scene
		{
			public const int AmbientLightColor = 0;
			public const int DiffuseLightColor = 1;
			public const int DiffuseLightDirection = 2;
			public const int FogParameter = 3;
			public const int FogColor = 4;
			public const int AmbientLightGrid = 5;
			public const int LightGridScaleAndOffset = 6;
			public const int CloudMap = 7;
			public const int CloudScaleAndOffset = 8;
			/// <summary>
			/// Slots 9 and 10 hold their positions so that ShadowMap stays at 11. Renumbering any
			/// entry shifts every later slot in the layout.
			/// </summary>
			public const int Free1 = 9;
			public const int Free2 = 10;
			public const int ShadowMap = 11;
			public const int ShadowParameter = 12;
			public const int FogMap = 13;
			public const int CloudParameter = 14;
		}

		/// <summary>
		/// Idle and Die are lists so that they can hold several variants, while every other clip is
		/// a single hash. The readonly modifier only fixes the list reference; the lists themselves
		/// can still be changed.
		/// </summary>
		public class AnimationCRCs
		{
			public readonly List<uint> Idle = new List<uint>();

			public readonly uint IdleRecruit;

			public readonly uint TurretYaw;

			public readonly uint TurretPitch;

			public readonly uint Move;

			public readonly uint Attack;

			public readonly uint AttackRef;

			public readonly uint Cheer;

			public readonly uint Hit;

			public readonly uint Recruit;

			public readonly List<uint> Die = new List<uint>();

			public readonly uint TakeOff;

			public readonly uint Open;

			public readonly uint Close;

			public readonly uint Empty;

			public readonly uint Up;

			public readonly uint Down;

			public readonly uint Landing;

			public readonly uint Pickup;

			public AnimationCRCs()
			{
				this.Idle.Add(Crc32.FromString("idle_v00"));
				this.IdleRecruit = Crc32.FromString("idle_recruit_v00");
				this.TurretYaw = Crc32.FromString("turret_v00");
				this.TurretPitch = Crc32.FromString("tilt_v00");
				this.Move = Crc32.FromString("move_v00");
				this.Attack = Crc32.FromString("attack_v00");
				this.AttackRef = Crc32.FromString("attack_ref_v00");
				this.Hit = Crc32.FromString("hit_v00");
				this.Cheer = Crc32.FromString("cheer_v00");
				this.Recruit = Crc32.FromString("recruit_v00");
				// Die holds two variants in order: index 0 is die_v00 and index 1 is die_v01. Idle
				// has only index 0.
				this.Die.Add(Crc32.FromString("die_v00"));
				this.Die.Add(Crc32.FromString("die_v01"));
				this.Open = Crc32.FromString("open_v00");
				this.Close = Crc32.FromString("close_v00");
				this.Empty = Crc32.FromString("empty_v00");
				this.Up = Crc32.FromString("up_v00");
				this.Down = Crc32.FromString("down_v00");
				this.Landing = Crc32.FromString("landing_v00");
				this.Pickup = Crc32.FromString("pickup_v00");
				this.TakeOff = Crc32.FromString("take_off_v00");
			}
		}

		/// <summary>
		/// Phase hashes for up to three phase sets. The third set has Prepare, Perform and Impact
		/// but no Idle.
		/// </summary>
		public class EffectCRCs
		{
			public readonly uint PhaseIdle;

			public readonly uint PhasePrepare;

			public readonly uint PhasePerform;

			public readonly uint PhaseImpact;

			public readonly uint PhaseIdle2;

			public readonly uint PhasePrepare2;

			public readonly uint PhasePerform2;

			public readonly uint PhaseImpact2;

			public readonly uint PhasePrepare3;

			public readonly uint PhasePerform3;

			public readonly uint PhaseImpact3;

			public EffectCRCs()
			{
				this.PhasePrepare = Crc32.FromString("Prepare");
				this.PhaseIdle = Crc32.FromString("Idle");
				this.PhasePerform = Crc32.FromString("Perform");
				this.PhaseImpact = Crc32.FromString("Impact");
				this.PhasePrepare2 = Crc32.FromString("Prepare2");
				this.PhaseIdle2 = Crc32.FromString("Idle2");
				this.PhasePerform2 = Crc32.FromString("Perform2");
				this.PhaseImpact2 = Crc32.FromString("Impact2");
				this.PhasePrepare3 = Crc32.FromString("Prepare3");
				this.PhasePerform3 = Crc32.FromString("Perform3");
				this.PhaseImpact3 = Crc32.FromString("Impact3");
			}
		}

		/// <summary>
		/// Each key is the hash of the quoted string, not of the field name, so renaming a field
		/// leaves its key unchanged.
		/// </summary>
		public class EffectParameterCRCs
		{
			public readonly uint TextruePath;

			public readonly uint NormalTextruePath;

			public readonly uint OffsetY;

			public readonly uint Color;

			public EffectParameterCRCs()
			{
				this.TextruePath = Crc32.FromString("TexturePath");
				this.OffsetY = Crc32.FromString("OffsetY");
				this.NormalTextruePath = Crc32.FromString("NormalTexturePath");
				this.Color = Crc32.FromString("Color");
			}
		}

		/// <summary>
		/// Clears every hash and nested instance by way of ResetStatics.
		/// </summary>
		internal static void VersionChangeReset()
		{
			ResetStatics();
		}

		/// <summary>
		/// Rebuilds all values after VersionChangeReset has cleared them.
		/// </summary>
		internal static void VersionChangeRestart()
		{
			InitializeStatics();
		}

		/// <summary>
		/// Leaves the hashes untouched and only increments VersionManager.ResetCounter.
		/// </summary>
		internal static void VersionChangeInit()
		{
			IncrementResetCounter();
		}
	}
}
