/*
 * Write-only proxies that record property changes for a UI node path and deliver them in batches.
 * Each setter stores the value and its compile-time type under a property name in a NodeData, then
 * registers the proxy in its factory's ProxyCacheWithData. Send hands the accumulated NodeData to
 * NuiManager.SetNodeData for the path and empties it. The names must match the keys that a node's
 * SetData reads, such as those in Mesh.SetData. VirtualListBoxProxy gives each list item a pooled
 * ProxyFactory and folds their pending data into a single "Items" property when it sends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SyraLin.Math;
using SyraLin.Math.Base;

namespace Magma.NUI.Proxy
{
	public abstract class ProxyBase
	{
		protected ProxyFactory proxyFactory;
		internal string nodePath;

		protected ProxyBase(ProxyFactory _proxyFactory, string _nodePath, NodeType _nodeType)
		{
			proxyFactory = _proxyFactory;
			nodePath = _nodePath;

			Data = new NodeData(_nodeType);
		}

		/// <summary>
		/// A later value under the same name replaces an earlier one within a batch. The recorded
		/// type is T as seen at the call, e.g. Measure? for DesiredWidth.
		/// </summary>
		protected void SetProperty<T>(string name, T value)
		{
			Data.Data[name] = new KeyValuePair<Type, object>(typeof(T), value);
			proxyFactory.ProxyCacheWithData.Add(this);
		}

		internal virtual void Send()
		{
			// With nothing pending, no call reaches NuiManager.
			if(Data.Data.Count == 0)
				return;

			NuiManager.Instance.SetNodeData(nodePath, Data);
			// Cleared after sending so the next batch carries only new changes.
			Data.Data.Clear();
		}

		internal NodeData Data { get; private set; }
	}

	public abstract class NodeProxy : ProxyBase
	{
		internal NodeProxy(ProxyFactory _proxyFactory, string nodePath, NodeType _nodeType)
			: base(_proxyFactory, nodePath, _nodeType)
		{
		}

		[Browsable(false)]
		public string Tag { set { SetProperty("Tag", value); } }
		public string Color { set { SetProperty("Color", value); } }
		public float GridWeight { set { SetProperty("GridWeight", value); } }
		public Measure? DesiredWidth { set { SetProperty("DesiredWidth", value); } }
		public Measure? DesiredHeight { set { SetProperty("DesiredHeight", value); } }
		public Measure MarginLeft { set { SetProperty("MarginLeft", value); } }
		public Measure MarginRight { set { SetProperty("MarginRight", value); } }
		public Measure MarginTop { set { SetProperty("MarginTop", value); } }
		public Measure MarginBottom { set { SetProperty("MarginBottom", value); } }
		public bool GrowHorizontal { set { SetProperty("GrowHorizontal", value); } }
		public Vector2 Scale { set { SetProperty("Scale", value); } }
		public float Rotation { set { SetProperty("Rotation", value); } }
		public Measure TranslationX { set { SetProperty("TranslationX", value); } }
		public Measure TranslationY { set { SetProperty("TranslationY", value); } }
	}

	public abstract class VisualProxy : NodeProxy
	{	
		internal VisualProxy(ProxyFactory _proxyFactory, string nodePath, NodeType _nodeType)
			: base(_proxyFactory, nodePath, _nodeType)
		{
		}

		public bool IsHitTestVisible { set { SetProperty("IsHitTestVisible", value); } }
		public bool Visible { set { SetProperty("Visible", value); } }
	}

	public class MeshProxy : VisualProxy
	{
		/// <summary>
		/// Holds every SetEffectProperty call since the last Send; the whole list is stored under
		/// "EffectProperties".
		/// </summary>
		List<Tuple<UInt32, UInt32, object>> m_lEffectProperties = new List<Tuple<uint, uint, object>>();

		internal MeshProxy(ProxyFactory _proxyFactory, string nodePath)
			: base(_proxyFactory, nodePath, NodeType.Mesh)
		{}

		public string Path { set { SetProperty("Path", value); } }
		public string SkeletonPath { set { SetProperty("SkeletonPath", value); } }
		public string EffectSetPath { set { SetProperty("EffectSetPath", value); } }
		public string Animation { set { SetProperty("Animation", value); } }

		public Vector3 MeshTranslation { set { SetProperty("MeshTranslation", value); } }
		public string FactionColor { set { SetProperty("FactionColor", value); } }

		public string SchedulePhase { set { SetProperty("SchedulePhase", value); } }
		/// <summary>
		/// Node and property names are hashed with CRC32 into the tuple that Mesh hands to
		/// IEffect.SetParameter. Two calls before Send yield one list with two entries.
		/// </summary>
		public void SetEffectProperty<T>(string _sNodeName, string _sPropertyName, T _value)
		{
			var crcNode = Crc32.FromString(_sNodeName);
			var crcProperty = Crc32.FromString(_sPropertyName);
			var lProperty = new Tuple<UInt32, UInt32, object>(crcNode, crcProperty, _value);
			m_lEffectProperties.Add(lProperty);
			SetProperty("EffectProperties", m_lEffectProperties);
		}
		public string SourceNode { set { SetProperty("SourceNode", value); } }
		public string TargetNode { set { SetProperty("TargetNode", value); } }

		internal override void Send()
		{
			base.Send();
			// Emptied after sending so the next batch does not repeat earlier parameters.
			m_lEffectProperties.Clear();
		}
	}

	public class GroupProxy : NodeProxy
	{
		internal GroupProxy(ProxyFactory _proxyFactory, string nodePath)
			: base(_proxyFactory, nodePath, NodeType.Group)
		{ }

		/// <summary>
		/// Shows or hides the nodes at the path: the Visible flag, as VisualProxy.Visible sets it.
		/// </summary>
		public bool Value { set { SetProperty("Visible", value); } }

		/// <summary>
		/// Lets subclasses such as ScrollGroupProxy pass their own node type.
		/// </summary>
		internal GroupProxy(ProxyFactory _proxyFactory, string nodePath, NodeType _nodeType = NodeType.Group)
			: base(_proxyFactory, nodePath, _nodeType)
		{ }
	}

	public class ScrollGroupProxy : GroupProxy
	{
		internal ScrollGroupProxy(ProxyFactory _proxyFactory, string nodePath)
			: base(_proxyFactory, nodePath, NodeType.ScrollGroup)
		{ }

		[Browsable(false)]
		public void ScrollToHome()
		{
			// Home and end share one key, -1 and 1, so the last call before Send wins.
			SetProperty("ScrollToBound", -1);
		}

		[Browsable(false)]
		public void ScrollToEnd()
		{
			SetProperty("ScrollToBound", 1);
		}

		public bool ReverseHome { set { SetProperty("ReverseHome", value); } }
	}

	public class VirtualListBoxProxy : NodeProxy
	{
		int m_iNumItems;
		/// <summary>
		/// Maps an item index, with -1 for the default item, to the factory that holds that item's
		/// proxies during the current batch.
		/// </summary>
		Dictionary<int, ProxyFactory> m_internalFactory = new Dictionary<int, ProxyFactory>();
		/// <summary>
		/// Kept across Sends, so it grows to the largest number of distinct items requested in one
		/// batch.
		/// </summary>
		List<ProxyFactory> m_internalFactoryPool = new List<ProxyFactory>();

		internal VirtualListBoxProxy(ProxyFactory _proxyFactory, string nodePath)
			: base(_proxyFactory, nodePath, NodeType.VirtualListBox)
		{ }

		public T GetDefaultItem<T>(string _name)
			where T : ProxyBase
		{
			return GetItem<T>(-1, _name);
		}

		public T GetItem<T>(int _iItemNumber, string _name)
			where T : ProxyBase
		{
			ProxyFactory factory = null;
			// The first request for an index in a batch takes the next pooled factory. For
			// example, requesting items 5 and then -1 maps them to pool[0] and pool[1]; asking for
			// 5 again reuses pool[0].
			if(!m_internalFactory.TryGetValue(_iItemNumber, out factory))
			{
				m_iNumItems++;
				if (m_iNumItems > m_internalFactoryPool.Count)
					m_internalFactoryPool.Add(new ProxyFactory());

				factory = m_internalFactoryPool[m_iNumItems - 1];

				m_internalFactory.Add(_iItemNumber, factory);
			}

			// Registers this proxy so its Send runs even when none of its own properties were set.
			if(!proxyFactory.ProxyCacheWithData.Contains(this))
				proxyFactory.ProxyCacheWithData.Add(this);

			return factory.Create<T>(_name);
		}

		internal override void Send()
		{
			if(m_iNumItems > 0)
			{
				// Keyed by item index and then by node path. Each NodeData is deep-copied because
				// the item proxy's data is cleared right after.
				var internalData = new Dictionary<int, Dictionary<string, NodeData>>();
				foreach(var internalFactory in m_internalFactory)
				{
					var data = new Dictionary<string, NodeData>();
					foreach(var proxy in internalFactory.Value.ProxyCacheWithData)
					{
						data.Add(proxy.nodePath, proxy.Data.DeepCopy());
						proxy.Data.Data.Clear();
					}

					internalFactory.Value.ProxyCacheWithData.Clear();
					internalData.Add(internalFactory.Key, data);
				}

				SetProperty("Items", internalData);
			}
			// Sends "Items" together with any other pending properties.
			base.Send();

			// Only the index mapping is cleared; the pooled factories are kept for reuse.
			m_iNumItems = 0;
			m_internalFactory.Clear();
		}

		public int ItemCount { set { SetProperty("ItemCount", value); } }

		[Browsable(false)]
		public void ScrollToItem(int _iItemIndex)
		{
			SetProperty("ScrollToItem", _iItemIndex);
		}
	}
}
