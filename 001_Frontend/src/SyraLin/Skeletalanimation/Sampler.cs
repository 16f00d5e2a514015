/*
 * Evaluates an animation's keyframe tracks into a pose buffer. PrepareFullSkeleton maps each joint
 * track to a 4-float slot and builds one Seginfo per track, plus an optional alpha segment. Each
 * Seginfo caches a cubic for the key interval around the last sampled time. Sample normalises the
 * time and has every segment evaluate its cubic; when the time leaves a segment's interval,
 * NewKeyframe finds the new interval and recomputes the coefficients.
 */
using System;
using System.Collections.Generic;
using SyraLin.Math;

namespace SyraLin.Skeletalanimation
{
	public class Sampler
	{
		[SyraLin.Base.MergerCustomReset]
		internal static void VersionChangeReset()
		{
			Cleanup();
		}

		internal static void VersionChangeRestart()
		{
			Reset();
		}

		internal static void VersionChangeInit()
		{
			Unload();
			Reset();
		}

		public class Seginfo
		{
			public float T0;
			public float InvDT;
			public ushort DestIndex;
			public ushort TrackIndex;
			public ushort CurrentKey;
			public Vector4 A;
			public Vector4 B;
			public Vector4 C;
			public Vector4 D;

			/// <summary>
			/// Evaluates ((A k + B) k + C) k + D, with k the fraction of the cached interval.
			/// Example: a linear segment with T0 0.2 and InvDT 5 sampled at 0.3 gives k 0.5, the
			/// midpoint of its keys. k is not rechecked after NewKeyframe. DestIndex counts 4-float
			/// slots.
			/// </summary>
			public void Sample(Sampler sampler, float[] destination, float time)
			{
				float k = (time - T0) * InvDT;
				if (k < 0 || k >= 1.0)
				{
					sampler.NewKeyframe(this, time);
					k = (time - T0) * InvDT;
				}
				float x = k * A.X;
				float y = k * A.Y;
				float z = k * A.Z;
				float w = k * A.W;
				x += B.X;
				y += B.Y;
				z += B.Z;
				w += B.W;
				x *= k;
				y *= k;
				z *= k;
				w *= k;
				x += C.X;
				y += C.Y;
				z += C.Z;
				w += C.W;
				x *= k;
				y *= k;
				z *= k;
				w *= k;
				x += D.X;
				y += D.Y;
				z += D.Z;
				w += D.W;
				int dest_i = DestIndex * 4;
				destination[dest_i + 0] = x;
				destination[dest_i + 1] = y;
				destination[dest_i + 2] = z;
				destination[dest_i + 3] = w;
			}

			/// <summary>
			/// Same cubic as Sample but only the X component, returned by Sample as the alpha
			/// value.
			/// </summary>
			public float SampleAlpha(Sampler sampler, float time)
			{
				float k = (time - T0) * InvDT;
				if (k < 0 || k >= 1.0)
				{
					sampler.NewKeyframe(this, time);
					k = (time - T0) * InvDT;
				}
				float x = k * A.X;
				x += B.X;
				x *= k;
				x += C.X;
				x *= k;
				x += D.X;
				return x;
			}
		}

		/// <summary>
		/// Scratch pair mapping a track to its destination slot while segments are built.
		/// </summary>
		protected struct Record
		{
			public uint TrackIndex;
			public uint DestIndex;
		}

		public Animation m_Animation;
		public int m_NumSegments;
		public Seginfo[] m_Segments;
		public int m_SkeletonSize;
		public int m_OutputBegin;
		public int m_OutputLength;
		/// <summary>
		/// Index of the alpha segment, stored after the m_NumSegments joint segments, or -1 when
		/// there is none.
		/// </summary>
		public int m_AlphaSegment = -1;
		public Animation.AddressMode m_AddressMode;
		public Animation.TangentMode m_TangentMode;

		/// <summary>
		/// Shared by every Sampler and resized by each PrepareFullSkeleton call.
		/// </summary>
		protected static Record[] s_Records = new Sampler.Record[0];
		protected static readonly bool s_SamplerForceZeroTime = false;

		/// <summary>
		/// Samples every joint segment into destination at a time normalised to 0-1, and returns
		/// the alpha track's value or 1 when there is none.
		/// </summary>
		public float Sample(float[] destination, float time)
		{
			if (Sampler.s_SamplerForceZeroTime)
				time = 0.0f;
			switch (m_AddressMode)
			{
				case Animation.AddressMode.Clamp:
					if (time < 0)
						time = 0;
					else if (time > 1f)
						time = 1f;
					break;
				case Animation.AddressMode.Repeat:
					// The C# remainder keeps the sign, so a negative result is shifted up by one
					// to bring it back into the clip's range.
					time %= 1f;
					if (time < 0)
						time += 1f;
					break;
			}
			for (int i = 0; i < m_NumSegments; i++)
				m_Segments[i].Sample(this, destination, time);

			if (m_AlphaSegment != -1)
				return m_Segments[m_AlphaSegment].SampleAlpha(this, time);
			return 1f;
		}

		public void NewKeyframe(Seginfo segment, float time)
		{
			Animation.TrackInfo trackInfo = m_Animation.GetTrackInfo(segment.TrackIndex);
			int controlPoint = -1;
			uint address = (uint)trackInfo.Address;
			float[] controlPointsX = m_Animation.ControlPointsX;
			Animation.ControlPoint[] controlPointsY = m_Animation.ControlPointsY;
			// Keeps the cached key if its time is strictly before the sample time and the next
			// key, if any, is strictly after; otherwise it searches the track, so a time exactly
			// on a key always searches.
			if (segment.CurrentKey < trackInfo.Length && controlPointsX[segment.CurrentKey + address] < time && (segment.CurrentKey + 1 >= (long)trackInfo.Length || controlPointsX[segment.CurrentKey + address + 1U] > time))
				controlPoint = (int)segment.CurrentKey;
			else
				controlPoint = m_Animation.FindControlPoint(time, segment.TrackIndex);

			int k0 = 0;
			int k1 = 0;
			float t0 = 0.0f;
			float t1 = 0.0f;
			bool constant = false;
			switch (m_AddressMode)
			{
				// Repeat wraps around the clip. A control point of -1 runs from the last key
				// shifted back by 1 to the first key. The last key runs to the first key shifted
				// forward by 1. Example: keys at 0.1, 0.5 and 0.9 sampled at 0.95 give t0 0.9 and
				// t1 1.1.
				case Animation.AddressMode.Repeat:
					if (controlPoint == -1)
					{
						k0 = (int)trackInfo.Length - 1;
						k1 = 0;
						t0 = controlPointsX[(long)address + k0] - 1f;
						t1 = controlPointsX[(long)address + k1];
						break;
					}
					if (controlPoint + 1 >= (long)trackInfo.Length)
					{
						k0 = (int)trackInfo.Length - 1;
						k1 = 0;
						t0 = controlPointsX[(long)address + k0];
						t1 = controlPointsX[(long)address + k1] + 1f;
						break;
					}
					k0 = controlPoint;
					k1 = controlPoint + 1;
					t0 = controlPointsX[(long)address + k0];
					t1 = controlPointsX[(long)address + k1];
					break;
				// Clamp holds the first key's value for a control point of -1 and the last key's
				// value past the last key.
				case Animation.AddressMode.Clamp:
					if (controlPoint == -1)
					{
						k0 = 0;
						t0 = controlPointsX[(long)address + k0];
						constant = true;
						break;
					}
					if (controlPoint + 1 >= (long)trackInfo.Length)
					{
						k0 = (int)trackInfo.Length - 1;
						t0 = controlPointsX[(long)address + k0];
						constant = true;
						break;
					}
					k0 = controlPoint;
					k1 = controlPoint + 1;
					t0 = controlPointsX[(long)address + k0];
					t1 = controlPointsX[(long)address + k1];
					break;
			}
			if (constant)
			{
				segment.T0 = t0;
				segment.InvDT = 1f;
				// A -1 control point becomes 65535 here, which fails the CurrentKey < Length test
				// next time for any shorter track and forces a search.
				segment.CurrentKey = (ushort)controlPoint;
				segment.A.X = segment.A.Y = segment.A.Z = segment.A.W = 0.0f;
				segment.B.X = segment.B.Y = segment.B.Z = segment.B.W = 0.0f;
				switch (m_TangentMode)
				{
					case Animation.TangentMode.Step:
					case Animation.TangentMode.Linear:
						segment.C.X = segment.C.Y = segment.C.Z = segment.C.W = 0.0f;
						break;
					case Animation.TangentMode.Hermite:
						// With Hermite tangents a held segment still moves along the key's
						// tangent, since k is time - T0 when InvDT is 1.
						segment.C = controlPointsY[(long)address + k0].Tangent;
						break;
				}
				Vector4 point = controlPointsY[(long)address + k0].Point;
				segment.D.X = point.X;
				segment.D.Y = point.Y;
				segment.D.Z = point.Z;
				segment.D.W = point.W;
			}
			else
			{
				float dt = t1 - t0;
				segment.T0 = t0;
				// Two keys at the same time give InvDT 0, so k stays 0 and the segment yields the
				// first key.
				segment.InvDT = dt == 0.0 ? 0.0f : 1.0f / dt;
				segment.CurrentKey = (ushort)controlPoint;
				Animation.ControlPoint controlPoint1 = controlPointsY[(long)address + k0];
				Animation.ControlPoint controlPoint2 = controlPointsY[(long)address + k1];
				Vector4 point1 = controlPoint1.Point;
				Vector4 point2 = controlPoint2.Point;
				switch (m_TangentMode)
				{
					case Animation.TangentMode.Step:
						segment.A.X = segment.A.Y = segment.A.Z = segment.A.W = 0.0f;
						segment.B.X = segment.B.Y = segment.B.Z = segment.B.W = 0.0f;
						segment.C.X = segment.C.Y = segment.C.Z = segment.C.W = 0.0f;
						segment.D.X = point1.X;
						segment.D.Y = point1.Y;
						segment.D.Z = point1.Z;
						segment.D.W = point1.W;
						break;
					case Animation.TangentMode.Linear:
						segment.A.X = segment.A.Y = segment.A.Z = segment.A.W = 0.0f;
						segment.B.X = segment.B.Y = segment.B.Z = segment.B.W = 0.0f;
						segment.C.X = point2.X - point1.X;
						segment.C.Y = point2.Y - point1.Y;
						segment.C.Z = point2.Z - point1.Z;
						segment.C.W = point2.W - point1.W;
						segment.D.X = point1.X;
						segment.D.Y = point1.Y;
						segment.D.Z = point1.Z;
						segment.D.W = point1.W;
						break;
					case Animation.TangentMode.Hermite:
						// Tangents are scaled by the interval length so they are per unit of k; A
						// to D are then the cubic Hermite coefficients, giving point1 at k 0 and
						// point2 at k 1.
						Vector4 tangentI = new Vector4(dt * controlPoint1.Tangent.X, dt * controlPoint1.Tangent.Y, dt * controlPoint1.Tangent.Z, dt * controlPoint1.Tangent.W);
						Vector4 tangentJ = new Vector4(dt * controlPoint2.Tangent.X, dt * controlPoint2.Tangent.Y, dt * controlPoint2.Tangent.Z, dt * controlPoint2.Tangent.W);
						segment.A.X = 2f * (point1.X - point2.X) + tangentI.X + tangentJ.X;
						segment.A.Y = 2f * (point1.Y - point2.Y) + tangentI.Y + tangentJ.Y;
						segment.A.Z = 2f * (point1.Z - point2.Z) + tangentI.Z + tangentJ.Z;
						segment.A.W = 2f * (point1.W - point2.W) + tangentI.W + tangentJ.W;
						segment.B.X = 3f * (-point1.X + point2.X) - 2f * tangentI.X - tangentJ.X;
						segment.B.Y = 3f * (-point1.Y + point2.Y) - 2f * tangentI.Y - tangentJ.Y;
						segment.B.Z = 3f * (-point1.Z + point2.Z) - 2f * tangentI.Z - tangentJ.Z;
						segment.B.W = 3f * (-point1.W + point2.W) - 2f * tangentI.W - tangentJ.W;
						segment.C.X = tangentI.X;
						segment.C.Y = tangentI.Y;
						segment.C.Z = tangentI.Z;
						segment.C.W = tangentI.W;
						segment.D.X = point1.X;
						segment.D.Y = point1.Y;
						segment.D.Z = point1.Z;
						segment.D.W = point1.W;
						break;
				}
			}
		}

		public void SetSkeleton(Skeleton skeleton)
		{
			m_SkeletonSize = 3 * skeleton.JointNumer;
		}

		public void PrepareFullSkeleton(Animation animation, bool beginAtZero = false)
		{
			m_Animation = animation;
			m_NumSegments = animation.NumTracks;
			m_AddressMode = animation.AnimationAddressMode;
			m_TangentMode = animation.AnimationTangentMode;
			Array.Resize(ref s_Records, m_NumSegments);
			uint alphaTrack = uint.MaxValue;
			int numRecords = 0;
			for (uint index = 0; index < m_NumSegments; ++index)
			{
				// A track with joint -1 is the alpha track; if several exist, the last one is
				// used.
				if (animation.GetTrackInfo(index).Joint == -1)
				{
					alphaTrack = index;
				}
				else
				{
					int joint = animation.GetTrackInfo(index).Joint;
					if (joint != -1)
					{
						s_Records[numRecords].TrackIndex = index;
						// Type picks one of the joint's three slots at offset Type - 1; joint 5
						// with Type 2 gives slot 16, floats 64-67.
						s_Records[numRecords].DestIndex = (uint)(3 * joint + (int)animation.GetTrackInfo(index).Type - 1);
						++numRecords;
					}
				}
			}
			if (numRecords > 0)
			{
				int minJoint = int.MaxValue;
				int maxJoint = int.MinValue;
				int segmentCount = numRecords + (alphaTrack != uint.MaxValue ? 1 : 0);
				m_Segments = new Seginfo[segmentCount];
				for (int index = 0; index < numRecords; ++index)
				{
					int jointIndex = (int)s_Records[index].DestIndex / 3;
					minJoint = System.Math.Min(minJoint, jointIndex);
					maxJoint = System.Math.Max(maxJoint, jointIndex);
				}
				for (int index = 0; index < numRecords; ++index)
				{
					m_Segments[index] = new Seginfo();
					m_Segments[index].CurrentKey = 0;
					m_Segments[index].TrackIndex = (ushort)s_Records[index].TrackIndex;
					m_Segments[index].DestIndex = (ushort)s_Records[index].DestIndex;
					NewKeyframe(m_Segments[index], 0.0f);
				}
				m_NumSegments = numRecords;
				// The range spans the lowest to highest animated joint, so joints 2 and 4 give
				// begin 6 and length 9 even if joint 3 has no track.
				m_OutputBegin = minJoint * 3;
				m_OutputLength = (maxJoint - minJoint + 1) * 3;
				// Only joint segments are sorted; the alpha segment is added after them, outside
				// the sorted range.
				Array.Sort(m_Segments, 0, numRecords, Comparer<Seginfo>.Create((a, b) => a.DestIndex - b.DestIndex));
				// With beginAtZero the lowest animated joint writes to slot 0, so the destination
				// needs only m_OutputLength slots.
				if (beginAtZero)
				{
					for (int index = 0; index < m_NumSegments; ++index)
						m_Segments[index].DestIndex = (ushort)(m_Segments[index].DestIndex - m_OutputBegin);
				}
				if (alphaTrack != uint.MaxValue)
				{
					m_AlphaSegment = numRecords;
					m_Segments[numRecords] = new Seginfo();
					m_Segments[numRecords].CurrentKey = 0;
					m_Segments[numRecords].TrackIndex = (ushort)alphaTrack;
					m_Segments[numRecords].DestIndex = 0;
					NewKeyframe(m_Segments[numRecords], 0.0f);
				}
				else
					m_AlphaSegment = -1;
			}
			else
			{
				// With no joint tracks the sampler outputs nothing, and an alpha track alone is
				// ignored.
				m_SkeletonSize = 0;
				m_NumSegments = 0;
				m_OutputBegin = 0;
				m_OutputLength = 0;
				m_AlphaSegment = -1;
			}
		}

		public static void Cleanup()
		{
			Sampler.s_Records = null;
		}

		public static void Reset()
		{
			Sampler.s_Records = new Record[0];
		}

		/// <summary>
		/// The attribute keeps the counter increment from being inlined or optimised away.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoOptimization | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void Unload()
		{
			Frontend.VersionManager.ResetCounter++;
		}
	}
}
