using System.Collections;
using System.Collections.Generic;

namespace GameStaticData
{
	/// <summary>
	/// Static-data list in load order, also found by the items' integer Id.
	/// </summary>
	public class MDCollection<T> : IEnumerable<T> where T : MDIntCollectionItem
	{
		private List<T> m_Items = new List<T>();
		private Dictionary<int, T> m_ItemsById = new Dictionary<int, T>();

		public int Count
		{
			get { return m_Items.Count; }
		}

		public List<T> Values
		{
			get { return m_Items; }
		}

		public void Add(T _item)
		{
			m_Items.Add(_item);
			if (_item != null)
			{
				m_ItemsById[_item.Id] = _item;
			}
		}

		/// <summary>
		/// Null when no item has this Id.
		/// </summary>
		public T GetById(int _iId)
		{
			T item;
			m_ItemsById.TryGetValue(_iId, out item);
			return item;
		}

		public T GetByIndex(int _iIndex)
		{
			return m_Items[_iIndex];
		}

		/// <summary>
		/// Null when the collection is empty.
		/// </summary>
		public T GetLast()
		{
			return m_Items.Count > 0 ? m_Items[m_Items.Count - 1] : null;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// Static-data table keyed by the items' Id (usually an E* enum); enumerates the items in load
	/// order.
	/// </summary>
	public class MDCollection<TKey, TValue> : IEnumerable<TValue> where TValue : MDCollectionItem<TKey>
	{
		private List<TValue> m_Items = new List<TValue>();
		private Dictionary<TKey, TValue> m_ItemsByKey = new Dictionary<TKey, TValue>();

		public int Count
		{
			get { return m_Items.Count; }
		}

		public IEnumerable<TKey> Keys
		{
			get { return m_ItemsByKey.Keys; }
		}

		public List<TValue> Values
		{
			get { return m_Items; }
		}

		/// <summary>
		/// An item with a key already present replaces the earlier one.
		/// </summary>
		public void Add(TValue _item)
		{
			TValue old;
			if (m_ItemsByKey.TryGetValue(_item.Id, out old))
			{
				m_Items[m_Items.IndexOf(old)] = _item;
			}
			else
			{
				m_Items.Add(_item);
			}
			m_ItemsByKey[_item.Id] = _item;
		}

		public bool ContainsKey(TKey _key)
		{
			return m_ItemsByKey.ContainsKey(_key);
		}

		/// <summary>
		/// Null when no item has this key.
		/// </summary>
		public TValue GetByKey(TKey _key)
		{
			TValue item;
			m_ItemsByKey.TryGetValue(_key, out item);
			return item;
		}

		public IEnumerator<TValue> GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
