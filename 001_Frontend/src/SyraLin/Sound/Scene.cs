/*
 * A spatial scene for sound. It registers itself with Manager when it is built and removes itself
 * in Dispose. Its nodes of the "SOUND" type slot are read out of m_DAQ as a fresh list for three
 * bulk operations: passing the Force2d flag on, disposing them in Clear, and updating them once
 * per Update call. The slot index is static. The static constructor and InitStatics resolve it,
 * ResetStatics sets it to 0, and the VersionChange hooks call these in turn.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SyraLin.Math;
using SyraLin.Scene;

namespace SyraLin.Sound
{
	public class Scene : SyraLin.Scene.Scene, IDisposable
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

		/// <summary>
		/// Index into m_DAQ for sound nodes. It stays 0 after ResetStatics until InitStatics runs
		/// again.
		/// </summary>
		private static int m_NodeSlot;

		private bool m_bForce2d;

		public bool Force2d
		{
			get
			{
				return this.m_bForce2d;
			}
			set
			{
				// Nodes are walked only when the flag actually changes, so setting the same value
				// costs nothing.
				if (this.m_bForce2d != value)
				{
					this.m_bForce2d = value;
					List<SyraLin.Scene.Node> list = new List<SyraLin.Scene.Node>();
					this.m_DAQ[Scene.m_NodeSlot].GetAll(list);
					// GetAll filled a local list, so the loop walks a snapshot of the slot's
					// nodes. Nodes that are not Sound nodes are skipped.
					for (int i = list.Count - 1; i >= 0; i--)
					{
						SyraLin.Sound.Node node = list[i] as SyraLin.Sound.Node;
						if (node != null)
						{
							node.Force2d = this.m_bForce2d;
						}
					}
				}
			}
		}

		[RemoteBridge.MagmaExport]
		public Scene(SyraLin.Math.BoundingBox box, int levels = 6) : base(box, levels)
		{
			Manager.Instance.AddScene(this);
		}

		public override void Clear()
		{
			List<SyraLin.Scene.Node> list = new List<SyraLin.Scene.Node>();
			this.m_DAQ[Scene.m_NodeSlot].GetAll(list);
			for (int i = list.Count - 1; i >= 0; i--)
			{
				SyraLin.Sound.Node node = list[i] as SyraLin.Sound.Node;
				if (node != null)
				{
					// Each sound node is disposed while still reachable through the slot, and only
					// then does base.Clear run.
					node.Dispose(false);
				}
			}
			base.Clear();
		}

		public void Add(Node _node)
		{
			// A new node takes over the scene's current Force2d flag before it is reparented.
			_node.Force2d = this.Force2d;
			_node.ReparentNode(null);
		}

		public void Dispose()
		{
			Manager.Instance.RemoveScene(this);
		}

		internal void Update(float _deltaTime)
		{
			List<SyraLin.Scene.Node> list = new List<SyraLin.Scene.Node>();
			// Every node in the sound slot gets Update, including nodes that are not Sound nodes.
			this.m_DAQ[Scene.m_NodeSlot].GetAll(list);
			for (int i = list.Count - 1; i >= 0; i--)
			{
				SyraLin.Scene.Node node = list[i];
				node.Update();
			}
		}

		static Scene()
		{
			Scene.m_NodeSlot = SyraLin.Scene.Scene.GetNodeTypeSlot("SOUND");
		}

		public static void ResetStatics()
		{
			Scene.m_NodeSlot = 0;
		}

		public static void InitStatics()
		{
			Scene.m_NodeSlot = SyraLin.Scene.Scene.GetNodeTypeSlot("SOUND");
		}

		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		public static void IncrementResetCounter()
		{
			Frontend.VersionManager.ResetCounter++;
		}
	}
}
