using SyraLin.Math;

namespace SyraLin.Skeletalanimation {
  public struct Joint {
    public Matrix m_InverseReference; //Stores the invere transformation matrix for a specific joint
    /// <summary>
    /// Holds an index into the joint array, not a reference to a joint.
    /// </summary>
    public int m_Parent;
    public int m_DictionaryIndex;
    public bool m_bIsDataJoint;
  }
}
