/*
 * Stack of pose buffers for blend tree evaluation, 12 floats per joint: translation, a rotation
 * quaternion and scale in three 4-float slots. Nodes Push to claim an entry and fill it;
 * Interpolate or Multiply then merges the top entry into the one below and pops it. Entries are
 * kept for reuse after SetStackEmpty, so their arrays carry over between frames.
 */
using System;
using System.Collections.Generic;
using SyraLin.Math;

namespace SyraLin.Skeletalanimation
{
	public class MixingStack
	{
		public class Entry
		{
			/// <summary>
			/// OutputBegin and OutputLength count 4-float slots, three per joint, and mark the
			/// joints this entry holds data for.
			/// </summary>
			public float[] Array = new float[0];
			public float Alpha;
			public int OutputBegin;
			public int OutputLength;
		}

		protected List<Entry> m_Entries = new List<Entry>();
		protected int m_StackPosition = -1;

		public void SetStackEmpty()
		{
			m_StackPosition = -1;
		}

		public void Push()
		{
			m_StackPosition++;
			// A new Entry is created only the first time the stack reaches this depth.
			if (m_StackPosition == m_Entries.Count)
				m_Entries.Add(new Entry());
		}

		public Entry GetTop()
		{
			return m_Entries[m_StackPosition];
		}

		public void Interpolate(float blend)
		{
			Entry src = m_Entries[m_StackPosition];
			Entry dst = m_Entries[m_StackPosition - 1];
			// Example: blend 0.5 with source alpha 1 weights each side 0.5; source alpha 0 leaves
			// the destination's overlapping joints untouched.
			float d0 = blend * src.Alpha;
			float d1 = 1.0f - d0;

			float q0 = d0;
			// Only joints covered by both entries are blended; dividing the slot counts by 3 turns
			// them into joint indices.
			int begin = System.Math.Max(src.OutputBegin, dst.OutputBegin) / 3;
			int numData = System.Math.Min(src.OutputBegin + src.OutputLength, dst.OutputBegin + dst.OutputLength) / 3;
			// Both arrays grow to the longer length so every index in either range is valid in
			// both.
			int resize = System.Math.Max(src.Array.Length, dst.Array.Length);
			if (src.Array.Length < resize)
				Array.Resize(ref src.Array, resize);
			if (dst.Array.Length < resize)
				Array.Resize(ref dst.Array, resize);
			float[] srcArray = src.Array;
			float[] dstArray = dst.Array;
			for (int j = begin; j < numData; j++)
			{
				bool r = true;
				bool s = true;
				int base_j = j*3*4;
				if (r)
				{
					dstArray[base_j + 4 - 4] = d1 * dstArray[base_j + 4 - 4] + q0 * srcArray[base_j + 4 - 4];
					dstArray[base_j + 4 - 3] = d1 * dstArray[base_j + 4 - 3] + q0 * srcArray[base_j + 4 - 3];
					dstArray[base_j + 4 - 2] = d1 * dstArray[base_j + 4 - 2] + q0 * srcArray[base_j + 4 - 2];
					dstArray[base_j + 4 - 1] = 1;
					float dot = dstArray[base_j + 4 + 0] * srcArray[base_j + 4 + 0] + dstArray[base_j + 4 + 1] * srcArray[base_j + 4 + 1] + dstArray[base_j + 4 + 2] * srcArray[base_j + 4 + 2] + dstArray[base_j + 4 + 3] * srcArray[base_j + 4 + 3];
					// Flipping the source quaternion when the dot product is negative blends along
					// the shorter arc; a dot of exactly 0 drops the source rotation out.
					float q1 = System.Math.Sign(dot) * q0;
					dstArray[base_j + 4 + 0] = d1 * dstArray[base_j + 4 + 0] + q1 * srcArray[base_j + 4 + 0];
					dstArray[base_j + 4 + 1] = d1 * dstArray[base_j + 4 + 1] + q1 * srcArray[base_j + 4 + 1];
					dstArray[base_j + 4 + 2] = d1 * dstArray[base_j + 4 + 2] + q1 * srcArray[base_j + 4 + 2];
					dstArray[base_j + 4 + 3] = d1 * dstArray[base_j + 4 + 3] + q1 * srcArray[base_j + 4 + 3];
					dstArray[base_j + 8 + 0] = d1 * dstArray[base_j + 8 + 0] + q0 * srcArray[base_j + 8 + 0];
					dstArray[base_j + 8 + 1] = d1 * dstArray[base_j + 8 + 1] + q0 * srcArray[base_j + 8 + 1];
					dstArray[base_j + 8 + 2] = d1 * dstArray[base_j + 8 + 2] + q0 * srcArray[base_j + 8 + 2];
					dstArray[base_j + 8 + 3] = 1;
				}
				else if (s)
				{
					for (int k = 0; k < 12; ++k)
						dstArray[base_j + k] = srcArray[base_j + k];
				}
			}
			// Joints only the source covers are copied unblended, while joints only the
			// destination covers stay as they were. Example: source begin 0, length 15 (joints
			// 0-4) onto destination begin 6, length 24 (joints 2-9) blends joints 2-4, copies
			// floats 0-23 and leaves begin 0, length 30.
			for (int l = src.OutputBegin * 4; l < begin * 3 * 4; ++l)
				dst.Array[l] = src.Array[l];
			for (int j1 = numData * 3 * 4; j1 < (src.OutputBegin + src.OutputLength) * 4; ++j1)
				dst.Array[j1] = src.Array[j1];
			int outputEnd = System.Math.Max(src.OutputBegin + src.OutputLength, dst.OutputBegin + dst.OutputLength);
			dst.OutputBegin = System.Math.Min(src.OutputBegin, dst.OutputBegin);
			dst.OutputLength = outputEnd - dst.OutputBegin;
			--m_StackPosition;
		}

		/// <summary>
		/// Composes the top entry onto the one below for every joint in the top array, ignoring
		/// alpha and output ranges. The lower translation is rotated by the upper rotation and the
		/// upper translation added; rotations multiply as lower times upper, and scales multiply
		/// per axis. The lower array must be at least as long as the upper one.
		/// </summary>
		public void Multiply()
		{
			Entry src = m_Entries[m_StackPosition];
			Entry dst = m_Entries[m_StackPosition - 1];
			float[] srcArray = src.Array;
			float[] dstArray = dst.Array;
			for (int i = 0; i < srcArray.Length; i += 12)
			{
				Vector3 vector3 = new Vector3(dstArray[i + 4 - 3] * srcArray[i + 4 + 2] - dstArray[i + 4 - 2] * srcArray[i + 4 + 1] - dstArray[i + 4 - 4] * srcArray[i + 4 + 3], dstArray[i + 4 - 2] * srcArray[i + 4 + 0] - dstArray[i + 4 - 4] * srcArray[i + 4 + 2] - dstArray[i + 4 - 3] * srcArray[i + 4 + 3], dstArray[i + 4 - 4] * srcArray[i + 4 + 1] - dstArray[i + 4 - 3] * srcArray[i + 4 + 0] - dstArray[i + 4 - 2] * srcArray[i + 4 + 3]);
				dstArray[i + 4 - 4] = dstArray[i + 4 - 4] + srcArray[i] + 2.0f * (vector3.Y * srcArray[i + 4 + 2] - vector3.Z * srcArray[i + 4 + 1]);
				dstArray[i + 4 - 3] = dstArray[i + 4 - 3] + srcArray[i + 1] + 2.0f * (vector3.Z * srcArray[i + 4 + 0] - vector3.X * srcArray[i + 4 + 2]);
				dstArray[i + 4 - 2] = dstArray[i + 4 - 2] + srcArray[i + 2] + 2.0f * (vector3.X * srcArray[i + 4 + 1] - vector3.Y * srcArray[i + 4 + 0]);
				dstArray[i + 4 - 1] = 1;
				Vector4 vector4 = new Vector4(dstArray[i + 4 + 0] * srcArray[i + 4 + 3] + dstArray[i + 4 + 3] * srcArray[i + 4 + 0] + dstArray[i + 4 + 1] * srcArray[i + 4 + 2] - dstArray[i + 4 + 2] * srcArray[i + 4 + 1], dstArray[i + 4 + 1] * srcArray[i + 4 + 3] + dstArray[i + 4 + 3] * srcArray[i + 4 + 1] + dstArray[i + 4 + 2] * srcArray[i + 4 + 0] - dstArray[i + 4 + 0] * srcArray[i + 4 + 2], dstArray[i + 4 + 2] * srcArray[i + 4 + 3] + dstArray[i + 4 + 3] * srcArray[i + 4 + 2] + dstArray[i + 4 + 0] * srcArray[i + 4 + 1] - dstArray[i + 4 + 1] * srcArray[i + 4 + 0], dstArray[i + 4 + 3] * srcArray[i + 4 + 3] - dstArray[i + 4 + 0] * srcArray[i + 4 + 0] - dstArray[i + 4 + 1] * srcArray[i + 4 + 1] - dstArray[i + 4 + 2] * srcArray[i + 4 + 2]);
				dstArray[i + 4 + 0] = vector4.X;
				dstArray[i + 4 + 1] = vector4.Y;
				dstArray[i + 4 + 2] = vector4.Z;
				dstArray[i + 4 + 3] = vector4.W;
				dstArray[i + 8 + 0] = dstArray[i + 8 + 0] * srcArray[i + 8 + 0];
				dstArray[i + 8 + 1] = dstArray[i + 8 + 1] * srcArray[i + 8 + 1];
				dstArray[i + 8 + 2] = dstArray[i + 8 + 2] * srcArray[i + 8 + 2];
				dstArray[i + 8 + 3] = 1;
			}
			--m_StackPosition;
		}
	}
}
