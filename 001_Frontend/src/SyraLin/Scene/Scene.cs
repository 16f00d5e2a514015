/*
 * Base spatial scene that files nodes into DAQ structures, one per node type slot, and counts
 * frames. Node type names map to slot indices through a static list shared by all scenes, which
 * the version-change hooks clear and rebuild. NextFrame can also step an attached timer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SyraLin.Math;
using SyraLin.Base;

namespace SyraLin.Scene
{
	public class Scene
	{
		[SyraLin.Base.MergerCustomReset]
		internal static void VersionChangeReset()
		{
			ResetStatics();
		}

		internal static void VersionChangeRestart()
		{
			InitStatics();
		}

		internal static void VersionChangeInit()
		{
			IncrementResetCounter();
			InitStatics();
		}

		public Scene(BoundingBox box, int levels = 6)
		{
			SetupDAQ(box, levels);
		}

		public void NextFrame()
		{
			// The timer steps only when SyncTimer was set and a timer is attached; the frame count
			// advances either way.
			if (m_SyncTimer && m_Timer != null)
			{
				m_Timer.Step();
			}

			m_CurrentFrame++;
		}
		
		public int CurrentFrame
		{
			get { return m_CurrentFrame; }
		}

		public ITimer Timer
		{
			get { return m_Timer; }
			set { m_Timer = value; }
		}

		public bool SyncTimer
		{
			set { m_SyncTimer = value; }
		}

		/// <summary>
		/// NodeType selects the DAQ, so it must be a valid index into m_DAQ.
		/// </summary>
		public void AddNode(Node node)
		{
			m_DAQ[node.NodeType].AddElement(node);
		}

		public void RemoveNode(Node node)
		{
			m_DAQ[node.NodeType].DeleteElement(node);
		}

		public void UpdateNode(Node node)
		{
			m_DAQ[node.NodeType].MoveElement(node);
		}

		public virtual void Clear()
		{
			for (int i = 0; i < m_DAQ.Length; ++i)
			{
				m_DAQ[i].DeleteAll();
			}
		}

		protected void SetupDAQ(BoundingBox box, int levels = 6)
		{
			// Exactly two DAQs are created, both covering the same box with the same level count,
			// so only node types 0 and 1 can be stored.
			m_DAQ = new DAQ[2];

			for (int i = 0; i < m_DAQ.Length; ++i)
			{
				m_DAQ[i] = new DAQ(levels, box);
			}
		}

		/// <summary>
		/// Returns the existing index of a name or appends it. Indices follow registration order,
		/// so the first name gets 0 and repeated names return the same slot.
		/// </summary>
		public static int GetNodeTypeSlot(string name)
		{
			int nodeType = m_NodeTypes.IndexOf(name);
			if (nodeType != -1)
			{
				return nodeType;
			}
		
			m_NodeTypes.Add(name);
			return m_NodeTypes.Count - 1;
		}

		static List<string> m_NodeTypes = new List<string>();

		public static void ResetStatics()
		{
			m_NodeTypes = null;
		}

		public static void InitStatics()
		{
			m_NodeTypes = new List<string>();
		}

		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		public static void IncrementResetCounter()
		{
			Frontend.VersionManager.ResetCounter++;
		}

		protected int m_CurrentFrame;
		protected DAQ[] m_DAQ;
		protected ITimer m_Timer;
		protected bool m_SyncTimer;
	}
}
