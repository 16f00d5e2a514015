/*
 * View parameter asking a region view to focus a grid position, optionally selecting the entity
 * there.
 */
using SyraLin.Math;

namespace Frontend.View
{
	public class RegionViewParameter : ViewParameter
	{
		public IntVector2 FocusGridPosition;
		public bool SelectEntityOnGridPosition;
		
		public RegionViewParameter(IntVector2 _focusGridPosition, bool _bSelectEntityOnGridPosition = true)
		{
			FocusGridPosition = _focusGridPosition;
			SelectEntityOnGridPosition = _bSelectEntityOnGridPosition;
		}
		
		/// <summary>
		/// Equality compares only FocusGridPosition; SelectEntityOnGridPosition is ignored.
		/// </summary>
		public override bool Equals(object obj)
		{
			RegionViewParameter other = obj as RegionViewParameter;
			if ((object)other == null)
				return false;
			return other.FocusGridPosition == FocusGridPosition;
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		
		/// <summary>
		/// == negates !=, which handles nulls: two nulls are equal, one null is unequal, and
		/// otherwise Equals decides.
		/// </summary>
		public static bool operator ==(RegionViewParameter left, RegionViewParameter right)
		{
			return !(left != right);
		}
		
		public static bool operator !=(RegionViewParameter left, RegionViewParameter right)
		{
			if (object.ReferenceEquals(left, null))
				return !object.ReferenceEquals(right, null);
			return !left.Equals(right);
		}
	}
}
