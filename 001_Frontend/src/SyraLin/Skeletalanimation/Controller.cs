/*
 * Turns a blend tree into per-joint matrices once per scene frame. MixDown borrows a MixingStack
 * from StackPool and lets the root node fill it. It then runs any post-processing on the top entry
 * and builds world and skinning matrices from that entry's 12 floats per joint. Transpose must
 * follow MixDown to copy the skinning matrices into the flat array for shaders. The tree is
 * prepared once after each RootNode assignment.
 */
using System;
using System.Collections.Generic;
using SyraLin.Math;
using SyraLin.Scene;

namespace SyraLin.Skeletalanimation
{
	public class Controller
	{
		protected AnimationData m_Data;
		protected MixingStack m_MixingStack;
		protected Scene.Scene m_Scene;
		/// <summary>
		/// Slot 0 holds the skeleton's SuperParent and joint i sits at i + 1, so a parent index of
		/// -1 reads slot 0.
		/// </summary>
		protected Matrix[] m_JointPalette;
		protected Matrix[] m_SkinningPalette;
		protected float[] m_ShaderSkinningPalette;
		protected BlendTreeNode m_RootNode;
		/// <summary>
		/// Starts at -1 so the first MixDown runs unless the scene frame is also -1.
		/// </summary>
		protected int m_LastUpdateFrame = -1;
		protected bool m_TreePrepared = false;

		protected List<JointPostProcessing> m_PostProcessing;

		public Controller(Scene.Scene scene)
		{
			m_Scene = scene;
		}

		public AnimationData Data
		{
			set
			{
				m_Data = value;
			}
		}

		public bool IsReady
		{
			get
			{
				if (m_Data == null)
					return false;
				if (m_RootNode == null)
					return false;
				return m_RootNode.IsReady;
			}
		}

		public BlendTreeNode RootNode
		{
			get
			{
				return m_RootNode;
			}
			set
			{
				m_RootNode = value;
				// Clearing the flag makes the next Update call Prepare on the new tree.
				m_TreePrepared = false;
			}
		}

		public void AddPostProcessing(JointPostProcessing processing)
		{
			if (m_PostProcessing == null)
				m_PostProcessing = new List<JointPostProcessing>();
			m_PostProcessing.Add(processing);
		}

		public float[] ShaderSkinningPalette
		{
			get
			{
				return m_ShaderSkinningPalette;
			}
		}

		public void MixDown()
		{
			if (!IsReady)
				return;

			if (m_Scene.CurrentFrame == m_LastUpdateFrame)
				return;
			m_LastUpdateFrame = m_Scene.CurrentFrame;
			// Buffers are rebuilt only when the joint count changes; the loop below never
			// overwrites slot 0.
			if ((m_SkinningPalette == null) || (m_SkinningPalette.Length != m_Data.JointNumber))
			{
				m_JointPalette = new Matrix[m_Data.JointNumber+1];
				m_SkinningPalette = new Matrix[m_Data.JointNumber];
				m_ShaderSkinningPalette = new float[12*m_Data.JointNumber];
				m_JointPalette[0] = m_Data.Skeleton.SuperParent;
			}
			m_MixingStack = StackPool.Pop();
			bool animationSucess = Update();
			if (!animationSucess)
				GotoReferencePose();
			else
			{
				MixingStack.Entry entry = m_MixingStack.GetTop();
				if (m_PostProcessing != null)
				{
					foreach(var post in m_PostProcessing)
					{
						post.Execute(entry, m_Data.Skeleton);
					}
				}
				float[] src = entry.Array;
				Matrix temp = Matrix.Identity;
				// Each joint reads translation from floats 0-2, a quaternion from 4-7 and scale
				// from 8-10 of its block; for joint 3 these start at 36, 40 and 44. The quaternion
				// is renormalised because blending does not keep unit length, and a zero length is
				// left alone to avoid dividing by zero.
				for (int i = 0; i < m_Data.Skeleton.JointNumer; i++)
				{
					int at = i * 3*4;
					Quaternion q = new Quaternion(src[at+4], src[at+4+1], src[at+4+2], src[at+4+3]);
					float len = q.Length();
					if (len != 0 && len != 1.0f)
					{
						float ilen = 1.0f / len;
						q.X *= ilen;
						q.Y *= ilen;
						q.Z *= ilen;
						q.W *= ilen;
					}
					temp.SetScaleQuaternionTranslation(
						new Vector3(src[at + 8 + 0], src[at + 8 + 1], src[at + 8 + 2]), q, 
						new Vector3(src[at + 0], src[at + 0 + 1], src[at + 0 + 2]));

					Joint j = m_Data.Skeleton.GetJoint(i);
					// World matrix is local times parent world, read from the slot filled earlier
					// in this pass, so each parent's index must be lower than its children's.
					QuickMatrixMultiply(ref m_JointPalette[i + 1], temp, m_JointPalette[j.m_Parent + 1]);
					QuickMatrixMultiply(ref m_SkinningPalette[i], j.m_InverseReference, m_JointPalette[i + 1]);
				}
			}
			StackPool.Push(m_MixingStack);
			m_MixingStack = null;
		}

		/// <summary>
		/// Treats both inputs as affine, ignoring their fourth column and fixing the result's to
		/// (0,0,0,1); the result's translation row is the left translation run through the right's
		/// 3x3 part plus the right's translation.
		/// </summary>
		protected void QuickMatrixMultiply(ref Matrix result, Matrix left, Matrix right)
		{
			result.M11 = left.M11 * right.M11 + left.M12 * right.M21 + left.M13 * right.M31;
			result.M12 = left.M11 * right.M12 + left.M12 * right.M22 + left.M13 * right.M32;
			result.M13 = left.M11 * right.M13 + left.M12 * right.M23 + left.M13 * right.M33;
			result.M14 = 0.0f;
			result.M21 = left.M21 * right.M11 + left.M22 * right.M21 + left.M23 * right.M31;
			result.M22 = left.M21 * right.M12 + left.M22 * right.M22 + left.M23 * right.M32;
			result.M23 = left.M21 * right.M13 + left.M22 * right.M23 + left.M23 * right.M33;
			result.M24 = 0.0f;
			result.M31 = left.M31 * right.M11 + left.M32 * right.M21 + left.M33 * right.M31;
			result.M32 = left.M31 * right.M12 + left.M32 * right.M22 + left.M33 * right.M32;
			result.M33 = left.M31 * right.M13 + left.M32 * right.M23 + left.M33 * right.M33;
			result.M34 = 0.0f;
			result.M41 = left.M41 * right.M11 + left.M42 * right.M21 + left.M43 * right.M31 + right.M41;
			result.M42 = left.M41 * right.M12 + left.M42 * right.M22 + left.M43 * right.M32 + right.M42;
			result.M43 = left.M41 * right.M13 + left.M42 * right.M23 + left.M43 * right.M33 + right.M43;
			result.M44 = 1.0f;
		}

		/// <summary>
		/// Writes each skinning matrix as its first, second and third columns in turn (M11, M21,
		/// M31, M41, ...), so joint 2 fills floats 24 to 35.
		/// </summary>
		public void Transpose()
		{
			if (!IsReady)
				return;
			for (int i = 0; i < m_Data.JointNumber; i++)
			{
				m_ShaderSkinningPalette[i * 12 + 0] = m_SkinningPalette[i].M11;
				m_ShaderSkinningPalette[i * 12 + 1] = m_SkinningPalette[i].M21;
				m_ShaderSkinningPalette[i * 12 + 2] = m_SkinningPalette[i].M31;
				m_ShaderSkinningPalette[i * 12 + 3] = m_SkinningPalette[i].M41;
				m_ShaderSkinningPalette[i * 12 + 4] = m_SkinningPalette[i].M12;
				m_ShaderSkinningPalette[i * 12 + 5] = m_SkinningPalette[i].M22;
				m_ShaderSkinningPalette[i * 12 + 6] = m_SkinningPalette[i].M32;
				m_ShaderSkinningPalette[i * 12 + 7] = m_SkinningPalette[i].M42;
				m_ShaderSkinningPalette[i * 12 + 8] = m_SkinningPalette[i].M13;
				m_ShaderSkinningPalette[i * 12 + 9] = m_SkinningPalette[i].M23;
				m_ShaderSkinningPalette[i * 12 + 10] = m_SkinningPalette[i].M33;
				m_ShaderSkinningPalette[i * 12 + 11] = m_SkinningPalette[i].M43;
			}
		}

		protected bool Update()
		{
			m_MixingStack.SetStackEmpty();
			if (m_RootNode == null)
				return false;
			if (!m_TreePrepared)
			{
				m_RootNode.Prepare();
				m_TreePrepared = true;
			}
			// The root may return a replacement node, such as a finished timed cross-fade
			// returning its target.
			m_RootNode = m_RootNode.Update(m_MixingStack, this);
			return true;
		}

		protected void GotoReferencePose()
		{
			if (!IsReady)
				return;

			for (int i = 0; i < m_Data.JointNumber; i++)
				SetReferenceJoint(i);
		}

		protected void SetReferenceJoint(int index)
		{
			if (!IsReady)
				return;

			var inv = m_Data.Skeleton.GetJoint(index);
			// The world matrix is the inverse of the inverse reference, so the skinning matrix
			// becomes the identity.
			m_JointPalette[index + 1] = Matrix.Inverse(inv.m_InverseReference);
			m_SkinningPalette[index] = Matrix.Identity;
		}

		/// <summary>
		/// Returns the joint's world matrix from the last MixDown, or the identity before the first
		/// one or for an index outside the palette.
		/// </summary>
		internal Matrix GetJointPosition(int index)
		{
			if (m_JointPalette == null)
				return Matrix.Identity;
			if (index < 0 || index + 1 >= m_JointPalette.Length)
				return Matrix.Identity;
			return m_JointPalette[index + 1];
		}
	}
}
