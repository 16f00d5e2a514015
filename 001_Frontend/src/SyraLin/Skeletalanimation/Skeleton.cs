/*
 * Reads a joint table from a binary stream and answers lookups on it. The constructor fills two
 * parallel arrays of the same length, m_Joints and m_Dictionary, where entry j of each belongs to
 * joint j. FindJoint turns a 32-bit key into that index, and GetJoint returns the joint at it.
 * SuperParent holds a separate matrix, which is the identity until it is set.
 */
using System;
using System.IO;
using SyraLin.Math;

namespace SyraLin.Skeletalanimation
{
    //***********************************************************************
    public class Skeleton
    {
        //*******************************************************************
        protected Joint[] m_Joints;
        /// <summary>
        /// Key-to-index table. m_Dictionary[j].m_Joint is always j, so the position FindJoint finds
        /// is also the joint's index.
        /// </summary>
        protected JointMeta[] m_Dictionary;

        //*******************************************************************
        protected Matrix m_SuperParent = Matrix.Identity;

        //*******************************************************************
        public Skeleton( int joints, int version, BinaryReader reader)
        {
            m_Joints = new Joint[joints];
            m_Dictionary = new JointMeta[joints];
            // For each joint the stream holds a UInt32 key, then from version 4 one boolean byte,
            // then for non-data joints a UInt32 parent and 16 floats. For example, version 4 reads
            // 73 bytes for a normal joint and 5 for a data joint, while version 3 reads 72 for
            // every joint.
            for (int j = 0; j < joints; j++)
            {
                m_Dictionary[j].m_Joint = j;
                m_Dictionary[j].m_Key = reader.ReadUInt32();

                if (version >= 4)
                {
                    // The stored flag is inverted, so a byte read as true marks a normal joint.
                    // Before version 4 there is no byte, and every joint is read as normal.
                    m_Joints[j].m_bIsDataJoint = !reader.ReadBoolean();
                }
                else
                {
                    m_Joints[j].m_bIsDataJoint = false;
                }
                
                m_Joints[j].m_DictionaryIndex = j;

                if (!m_Joints[j].m_bIsDataJoint)
                {
                    m_Joints[j].m_Parent = (int)reader.ReadUInt32();

                    // The 16 floats are read row by row, from M11 to M44.
                    m_Joints[j].m_InverseReference.M11 = reader.ReadSingle();
                    m_Joints[j].m_InverseReference.M12 = reader.ReadSingle();
                    m_Joints[j].m_InverseReference.M13 = reader.ReadSingle();
                    m_Joints[j].m_InverseReference.M14 = reader.ReadSingle();

                    m_Joints[j].m_InverseReference.M21 = reader.ReadSingle();
                    m_Joints[j].m_InverseReference.M22 = reader.ReadSingle();
                    m_Joints[j].m_InverseReference.M23 = reader.ReadSingle();
                    m_Joints[j].m_InverseReference.M24 = reader.ReadSingle();

                    m_Joints[j].m_InverseReference.M31 = reader.ReadSingle();
                    m_Joints[j].m_InverseReference.M32 = reader.ReadSingle();
                    m_Joints[j].m_InverseReference.M33 = reader.ReadSingle();
                    m_Joints[j].m_InverseReference.M34 = reader.ReadSingle();

                    m_Joints[j].m_InverseReference.M41 = reader.ReadSingle();
                    m_Joints[j].m_InverseReference.M42 = reader.ReadSingle();
                    m_Joints[j].m_InverseReference.M43 = reader.ReadSingle();
                    m_Joints[j].m_InverseReference.M44 = reader.ReadSingle();
                }
            }
        }

        //*******************************************************************
        public Matrix SuperParent
        {
            get
            {
                return m_SuperParent;
            }
            set
            {
                m_SuperParent = value;
            }
        }

        //*******************************************************************
        public int JointNumer
        {
            get
            {
                return m_Joints.Length;
            }
        }

        //*******************************************************************
        public int FindJoint( UInt32 key )
        {
            // Returns -1 when no key matches, and the first matching joint when keys repeat.
            return Array.FindIndex( m_Dictionary, a => a.m_Key == key );
        }
        public Joint GetJoint( int index )
        {
            return m_Joints[index];
        }
    }
}
