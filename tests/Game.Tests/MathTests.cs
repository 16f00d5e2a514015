// Tests of the engine math (SyraLin.Math, SyraLin.Math.Base): one short test per rule a job rests on.
using SyraLin.Math;
using SyraLin.Math.Base;
using Xunit;

namespace Game.Tests
{
	public class MathTests
	{
		private static void Near(float expected, float actual)
		{
			Assert.InRange(actual, expected - 1e-4f, expected + 1e-4f);
		}

		[Fact]
		public void QuaternionMatrixRoundTripAndInverse()
		{
			Quaternion q = Quaternion.FromAxisAngle(new Vector3(1, 2, 3).Normalized, 0.7f);
			Quaternion back = Quaternion.FromMatrix(Matrix.FromQuaternion(q));
			Near(q.X, back.X); Near(q.Y, back.Y); Near(q.Z, back.Z); Near(q.W, back.W);

			Vector3 v = new Vector3(4, -5, 6);
			Vector3 byQuaternion = Vector3.Transform(v, q);
			Vector3 byMatrix = Vector3.Transform(v, Matrix.FromQuaternion(q));
			Near(byQuaternion.X, byMatrix.X); Near(byQuaternion.Y, byMatrix.Y); Near(byQuaternion.Z, byMatrix.Z);

			Matrix m = Matrix.FromScaleQuaternionTranslation(new Vector3(2, 3, 4), q, new Vector3(7, 8, 9));
			Matrix identity = Matrix.Inverse(m) * m;
			Matrix expected = Matrix.Identity;
			Near(expected.M11, identity.M11); Near(expected.M12, identity.M12); Near(expected.M13, identity.M13); Near(expected.M14, identity.M14);
			Near(expected.M21, identity.M21); Near(expected.M22, identity.M22); Near(expected.M23, identity.M23); Near(expected.M24, identity.M24);
			Near(expected.M31, identity.M31); Near(expected.M32, identity.M32); Near(expected.M33, identity.M33); Near(expected.M34, identity.M34);
			Near(expected.M41, identity.M41); Near(expected.M42, identity.M42); Near(expected.M43, identity.M43); Near(expected.M44, identity.M44);
		}

		[Fact]
		public void Crc32MatchesStateTags()
		{
			// Tags of state-tags.tsv: CRC-32 of the property name.
			Assert.Equal(0x2ABD43F2u, Crc32.FromString("Id"));
			Assert.Equal(0xE9F37A3Au, Crc32.FromString("Players"));
		}

		[Fact]
		public void Matrix3x2TransformsRect()
		{
			BoundingRect moved = Matrix3x2.TransformRect(Matrix3x2.Transformation(2, 2, 0, 10, 20), new BoundingRect(Vector2.Zero, new Vector2(1, 1)));
			Assert.Equal(new Vector2(10, 20), moved.Min);
			Assert.Equal(new Vector2(12, 22), moved.Max);

			// A quarter turn maps (x, y) to (y, -x); the result is the box around the turned corners.
			BoundingRect turned = Matrix3x2.TransformRect(Matrix3x2.Rotation270deg, new BoundingRect(Vector2.Zero, new Vector2(2, 1)));
			Assert.Equal(new Vector2(0, -2), turned.Min);
			Assert.Equal(new Vector2(1, 0), turned.Max);
		}

		[Fact]
		public void IntVector2KeyPacking()
		{
			// X in the high 16 bits, Y in the low 16 bits, as the server's coordinates.
			Assert.Equal(0x00050003, new IntVector2(5, 3).ToInt());
			Assert.Equal(new IntVector2(5, 3), new IntVector2(0x00050003));
			Assert.Equal(new IntVector2(5, 3), new IntVector2(327683u));
			IntVector2 cell = new IntVector2(1234, 4321);
			Assert.Equal(cell, new IntVector2(cell.ToInt()));
		}

		[Fact]
		public void CubicColorKeysBlendPerChannelWithinRange()
		{
			// A cubic colour track (UI animation) from black to white: half way is mid grey, and an
			// overshoot stays at the channel's bound.
			Interpolation.IInterpolator<System.Drawing.Color> colors = Interpolation.Create<System.Drawing.Color>();
			System.Drawing.Color black = System.Drawing.Color.Black, white = System.Drawing.Color.White;
			Assert.Equal(System.Drawing.Color.FromArgb(255, 127, 127, 127), colors.Cubic(black, black, white, white, 0.5f));
			Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0, 0), colors.Cubic(white, black, black, white, 0.5f));
		}
	}
}
