using System.Collections.Generic;

namespace Frontend.View.Combat
{
	/// <summary>
	/// Hands out spaced sort orders from a fixed set and takes them back for reuse.
	/// </summary>
	public class SortOrderPool
	{
		private Queue<int> m_SortOrders;
		private List<int> m_UsedSortOrders = new List<int>();
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="_spread">The distance between each sortorder in the pool to allow "subordering" to be used.
		///	It is recommendet to use a spread of a least 10 to have enough free space between two different sortorders for "subordering". </param>
		/// <param name="_count">The number of sortorders in the pool</param>
		/// <param name="_baseSortOrder">The baseSortOrder for this pool.
		///	BaseSortOrder is the startvalue of this sortorder pool and all sortorders will be constructed relatively to this sortorder.</param>
		public SortOrderPool(int _spread, int _count, int _baseSortOrder = 0)
		{
			m_SortOrders = new Queue<int>();
			// With spread 10, count 3, base 100 this queues 100, 110, 120; a spread of zero or
			// less never ends the loop.
			for (int i=0; i < _count*_spread; i+=_spread)
			{
				m_SortOrders.Enqueue(_baseSortOrder+i);
			}
		}
		
		/// <summary>
		/// Gets the next free sortorder.
		/// If no sortorder is free anymore an exception is thrown.
		/// So it is recommended to get a sortorder with a specific ID and release it after beeing used</summary>
		/// <returns>The next free sortorder.</returns>
		public int GetNextFreeSortOrder()
		{
			// Throws InvalidOperationException when every sort order is taken.
			int sortOrder = m_SortOrders.Dequeue();
			m_UsedSortOrders.Add(sortOrder);
			return sortOrder;
		}
		
		/// <summary>
		/// Releases the sortorder and puts it back into the queue.
		/// If this sortorder was not used before, release will be ignored</summary>
		/// <param name="_sortOrder">SortOrder which shall be released.</param>
		public void ReleaseSortOrder(int _sortOrder)
		{
			// Only values handed out and not yet released go back, so a double release cannot
			// duplicate a queue entry.
			if(m_UsedSortOrders.Remove(_sortOrder))
				m_SortOrders.Enqueue(_sortOrder);
		}
	}
}
