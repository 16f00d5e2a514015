namespace SyraLin.Skeletalanimation
{
	public struct JointMeta
	{
		public uint m_Key;
		public int m_Joint; //Allocated joint.
		/// <summary>
		/// Lists indices of the child joints.
		/// </summary>
		public int[] m_Childs; //The children of this joint.
	}

	public delegate void AnimationEvent();
}
