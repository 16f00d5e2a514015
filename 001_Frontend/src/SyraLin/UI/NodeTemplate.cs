/*
 * Loads a serialized UI node tree from a data path, either through a preload tracker or
 * immediately. It then creates window instances from that tree on demand. The storage callback
 * hands the raw data to the application thread, where it is deserialized into m_Node. Load
 * progress is reported as 0, 0.5 or 1 by walking the tree for unready meshes and unresolved
 * references. CreateAndAdd then clones the loaded window, initializes it and registers it with the
 * NUI manager.
 */
using System;
using SyraLin.Application;
using SyraLin.Util;
using SyraLin.Storage;
using Magma.NUI.Theme;
using Magma.NUI;

namespace SyraLin.UI
{
	public class NodeTemplate
	{
		private Magma.NUI.Node m_Node;
		private string m_DataPath;
		private Magma.NUI.Theme.Theme m_Theme;

		public NodeTemplate(PreloadTracker tracker, string dataPath, Magma.NUI.Theme.Theme theme=null)
		{
			m_Theme = theme;
			m_DataPath = dataPath;
			if (tracker != null)
			{
				// With a tracker, loading is deferred until the tracker calls LoadNode;
				// GetNodeLoadProgress is passed so the tracker can poll completion.
				tracker.AddElement(LoadNode,GetNodeLoadProgress, theme != null ? 0 : 1);
			}
			else
			{
				LoadNode();
			}
        }

		public void LoadNode()
		{
			SyraLin.Storage.Manager.Load(m_DataPath, OnNodeLoaded);
		}

		public Magma.NUI.Node LoadedNode
		{
			get { return m_Node; }
		}

		public string InternalPath { get; set; }

		/// <summary>
		/// Returns 0 before deserialization, 0.5 while any mesh or reference in the tree is
		/// unready, and 1 when the whole tree is ready.
		/// </summary>
		public float GetNodeLoadProgress()
		{
			if (m_Node == null)
			{
				return 0.0f;
			}

			if (!AreNodesLoaded(m_Node))
			{
				return 0.5f;
			}

			return 1.0f;
		}

		private void OnNodeLoaded(string _sourcePath, IMemoryBlock _data)
		{
			// Deserialization is moved onto the app thread, so m_Node is only assigned there.
			SyraLin.Application.Application.Current.ExecuteOnAppThread(delegate { NodeLoadedCallback(_sourcePath, _data); });
		}

		private void NodeLoadedCallback(string _sourcePath, IMemoryBlock _data)
		{
			using (System.IO.BinaryReader reader = new System.IO.BinaryReader(_data.GetStream(), System.Text.Encoding.UTF8))
			{
				m_Node = Magma.NUI.Node.Load(reader);
			}
			_data.Dispose();
		}

		/// <summary>
		/// Nodes that are not groups, meshes or references count as loaded. A reference is loaded
		/// only when its target exists and that target is itself fully loaded.
		/// </summary>
		private bool AreNodesLoaded(Magma.NUI.Node node)
		{
			bool loaded = true;
			if (node is Group)
			{
				foreach (Magma.NUI.Node child in ((Group) node).Children)
				{
					loaded &= AreNodesLoaded(child);
				}
			}
			else if (node is Magma.NUI.Mesh)
			{
				return ((Magma.NUI.Mesh) node).IsReady;
			}
			else if (node is Reference)
			{
				if (((Reference) node).NodeRef == null)
				{
					loaded = false;
				}
				else if (((Reference) node).NodeRef.Value == null)
				{
					loaded = false;
				}
				else
				{
					loaded = AreNodesLoaded(((Reference) node).NodeRef.Value);
				}
			}
			return loaded;
		}

		/// <summary>
		/// Throws NotSupportedException when the loaded node is neither a Window nor a Reference,
		/// including before loading finishes, while m_Node is still null. For a reference, the
		/// first child is cloned. Game mode uses ReferenceClone and other modes use DeepCopy.
		/// </summary>
		public Magma.NUI.Window CreateAndAdd(string postfix = "", string templateName = null, int _iLayer = 100, bool _bConsumeBubbleEvents = true)
		{
			Window cloned = null;
			if (m_Node is Window)
			{
				if (NuiManager.s_eMode == NuiManager.EMode.Game)
				{
					cloned = m_Node.ReferenceClone() as Window;
				}
				else
				{
					cloned = m_Node.DeepCopy() as Window;
				}
			}
			else if (m_Node is Reference)
			{
				if (NuiManager.s_eMode == NuiManager.EMode.Game)
				{
					cloned = ((Reference) m_Node).Children[0].ReferenceClone() as Window;
                }
				else
				{
					cloned = ((Reference) m_Node).Children[0].DeepCopy() as Window;
                }
			}
			else
			{
				throw new NotSupportedException();
			}
			// The postfix lets several clones of one template get distinct names, for example
			// "Dialog" plus "_2" gives "Dialog_2".
			cloned.Name += postfix;
			cloned.ConsumeBubbleEvents = _bConsumeBubbleEvents;
			cloned.Initialize();
			cloned.ThemeUpdate();
			cloned.SetTemplateName(templateName);
			NuiManager.Instance.AddWindow(cloned, _iLayer);
			return cloned;
		}
	}
}
