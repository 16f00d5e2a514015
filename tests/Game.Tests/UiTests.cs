// Issue 19: the UI draws what the windows hold.
using Magma.NUI;
using SyraLin.Math;
using Xunit;

namespace Game.Tests
{
	[Collection(StaticStateCollection.Name)]
	public class UiTests
	{
		class CountingNode : Group
		{
			public int Draws;

			public override bool Draw(ref Matrix3x2 _nodeToScreenMatrixParent, ref Vector4 _color, ref Vector4 _colorAdditive, ref Matrix3x2 _nodeToClipMatrixParent, ref Matrix3x2 _clipMatrix, ref BoundingRect _clipRect, IDrawContext _context)
			{
				Draws++;
				return true;
			}
		}

		// A window is a Group: its Draw goes through Group.DrawGroup to each child.
		[Fact]
		public void GroupDrawsItsChildren()
		{
			var child = new CountingNode();
			// As the templates write a node: opaque white.
			var group = new Group { Color = new Magma.NUI.Theme.ThemeReferenceColor { Value = System.Drawing.Color.White } };
			group.ChildAdd(child);
			group.Initialize();
			Matrix3x2 identity = Matrix3x2.Identity, clipMatrix = Matrix3x2.Identity, screen = Matrix3x2.Identity;
			Vector4 color = Vector4.One, additive = Vector4.Zero;
			var clip = new BoundingRect(new Vector2(-1, -1), new Vector2(1281, 721));
			Assert.True(group.Draw(ref screen, ref color, ref additive, ref identity, ref clipMatrix, ref clip, null));
			Assert.Equal(1, child.Draws);
		}
	}
}
