using System;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable 1591

namespace Magma.NUI.Proxy
{
	/// <summary>
	/// Factory used to create and buffer proxies.
	/// </summary>
	public class ProxyFactory
	{
		/// <summary>
		/// The proxy cache
		/// </summary>
		private readonly Dictionary<string, ProxyBase> m_ProxyCache = new Dictionary<string, ProxyBase>();
		/// <summary>
		/// The proxy cache with data
		/// </summary>
		private readonly HashSet<ProxyBase> m_ProxyCacheWithData = new HashSet<ProxyBase>();

		/// <summary>
		/// Initializes a new instance of the <see cref="ProxyFactory"/> class.
		/// </summary>
		internal ProxyFactory()
		{}

		/// <summary>
		/// Creates the specified name as proxy node using the specified name as HOT path.
		/// </summary>
		/// <typeparam name="T">Type of proxy node to create.</typeparam>
		/// <param name="_nameParts">HOT path.</param>
		/// <returns>Newly created proxy node.</returns>
		public T Create<T>(params string[] _nameParts) where T : ProxyBase
		{
		    // Parts are joined with dots, but dots next to "@" are removed. For example, ("a",
		    // "@b", "c") becomes "a@b@c".
		    return Create<T>(string.Join(".", _nameParts).Replace(".@", "@").Replace("@.", "@"));
		}

		/// <summary>
		/// Creates the specified name as proxy node using the specified name as HOT path.
		/// </summary>
		/// <typeparam name="T">Type of proxy node to create.</typeparam>
		/// <param name="_name">HOT path.</param>
		/// <returns>Newly created proxy node.</returns>
		public T Create<T>(string _name) where T : ProxyBase
		{
			ProxyBase proxy;

			// Proxies are cached by path, so asking for the same path twice returns the same
			// instance and its queued changes.
			if (!m_ProxyCache.TryGetValue(_name, out proxy))
			{
				proxy = CreateNewProxy<T>(_name);
				// The cache key is the path alone, so a later request for a different proxy type
				// on the same path throws an invalid-cast exception.
				m_ProxyCache.Add(_name, proxy);
			}

			return (T)proxy;
		}

		/// <summary>
		/// Creates a new proxy.
		/// </summary>
		/// <typeparam name="T">Type of proxy node to create.</typeparam>
		/// <param name="_name">HOT path.</param>
		/// <returns>Newly created proxy node.</returns>
		private ProxyBase CreateNewProxy<T>(string _name) where T : ProxyBase
		{
			// An exact type match is required, so a type derived from a listed proxy falls through
			// to the exception.
			Type type = typeof(T);
			if (type == typeof(AnimationProxy))
			{
				return new AnimationProxy(this, _name);
			}       
			if (type == typeof(BevelProxy))
			{
				return new BevelProxy(this, _name);
			}          
			if (type == typeof(BitmapProxy))
			{
				return new BitmapProxy(this, _name);
			}
			if (type == typeof(ButtonProxy))
			{
				return new ButtonProxy(this, _name);
            }
			if (type == typeof(ChoiceProxy))
			{
			    return new ChoiceProxy(this, _name);
			}
			if (type == typeof(GroupProxy))
			{
				return new GroupProxy(this, _name);
			}
			if (type == typeof(LabelProxy))
			{
				return new LabelProxy(this, _name);
			}
			if (type == typeof(ListBoxProxy))
			{
				return new ListBoxProxy(this, _name);
			}
			if (type == typeof(MeshProxy))
			{
				return new MeshProxy(this, _name);
			}
			if (type == typeof(PieProxy))
			{
				return new PieProxy(this, _name);
			}
			if (type == typeof(ReferenceProxy))
			{
				return new ReferenceProxy(this, _name);
			}
			if (type == typeof(ScrollGroupProxy))
			{
				return new ScrollGroupProxy(this, _name);
			}
			if (type == typeof(SliderProxy))
			{
                return new SliderProxy(this, _name);
			}
			if (type == typeof(SwitchProxy))
			{
				return new SwitchProxy(this, _name);
			}
			if (type == typeof(TextBoxProxy))
			{
				return new TextBoxProxy(this, _name);
			}
			if (type == typeof(VirtualListBoxProxy))
			{
				return new VirtualListBoxProxy(this, _name);
			}
			if (type == typeof(WindowProxy))
			{
			    return new WindowProxy(this, _name);
			}
			
			// Every new proxy type must be added to this list, or creating it fails at run time.
			throw new Exception("unknown proxy type");
		}

		/// <summary>
		/// Calls a proxy method on a node once the delay (UI time, seconds) has passed, in a UI
		/// update of its own. _types[0] is the type the node (the first parameter) must have,
		/// _types[1] the proxy type whose method is called with the remaining parameters.
		/// </summary>
		public void CallMethodDelayed(string _methodName, float _delay, Type[] _types, object[] _parameters)
		{
			float dueTime = NuiManager.Instance.Timer + _delay;
			Action call = null;
			call = () =>
			{
				// Queued actions run once per UI update; until the delay has passed the call
				// queues itself again.
				if (NuiManager.Instance.Timer < dueTime)
				{
					NuiManager.Instance.EnqueueAction(call);
					return;
				}
				if (!_types[0].IsInstanceOfType(_parameters[0]))
				{
					return;
				}
				string path = NuiManager.Instance.GetNodePath((Node)_parameters[0]);
				NuiManager.Instance.SendUpdate(_factory =>
				{
					object proxy = typeof(ProxyFactory).GetMethod("Create", new[] { typeof(string) }).MakeGenericMethod(_types[1]).Invoke(_factory, new object[] { path });
					_types[1].GetMethod(_methodName).Invoke(proxy, _parameters.Skip(1).ToArray());
				});
			};
			NuiManager.Instance.EnqueueAction(call);
		}

		/// <summary>
		/// Sends all nodes that need preparation.
		/// </summary>
		internal void Send()
		{
			// Each proxy with queued changes is sent once per call. The set holds each proxy only
			// once.
			foreach (var proxy in ProxyCacheWithData)
			{
				proxy.Send();
			}
			// The set is cleared only after every proxy has sent. If one send throws, the set is
			// not cleared and every proxy still in it is sent again on the next call.
			ProxyCacheWithData.Clear();
		}

        /// <summary>
        /// Gets the proxy cache with data.
        /// </summary>
        internal HashSet<ProxyBase> ProxyCacheWithData
        {
            get
            {
                return m_ProxyCacheWithData;
            }
        }
	}
}
