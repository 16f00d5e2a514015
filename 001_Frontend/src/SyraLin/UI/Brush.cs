/*
 * Sets out the base brush contract for the UI layer and a solid-colour brush that is always ready
 * and reports a 1×1 size.
 */
using System;
using Magma.NUI;

namespace SyraLin.UI
{	
	internal abstract class Brush : IBrush
	{
		/// <summary>
		/// Subclasses that do not override this report BrushType.Unknown.
		/// </summary>
		public virtual BrushType Type { get { return BrushType.Unknown;} }
		public abstract bool IsReady { get; }
		public abstract int Width { get; }
		public abstract int Height { get; }	
	}


	internal class ColorBrush : Brush
	{
		private uint m_Color;

		public uint Color { get { return m_Color; } }

		public override BrushType Type{ get { return BrushType.Color; } } 
		public override bool IsReady { get { return true; } }
		public override int Width { get { return 1; } }
		public override int Height { get { return 1; } }					
	}
}
