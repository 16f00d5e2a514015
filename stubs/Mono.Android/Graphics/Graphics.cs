// Stand-in for Android.Graphics(+Drawables): Color, Point, Rect, Bitmap (size read from the PNG
// header) and BitmapFactory decoding drawables of the app's Resources folder.
using System;
using System.IO;
using Android.Content.Res;
using Android.Runtime;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int m_Argb;
		public Color(int argb) { m_Argb = argb; }
		public int ToArgb() { return m_Argb; }
		public static implicit operator int(Color c) { return c.m_Argb; }
		public static Color Black { get { return new Color(unchecked((int)0xff000000)); } }
		public static Color White { get { return new Color(unchecked((int)0xffffffff)); } }
		public static Color Transparent { get { return new Color(0); } }
	}

	public class Point : Java.Lang.Object
	{
		public Point() { }
		public Point(int x, int y) { X = x; Y = y; }
		public int X { get; set; }
		public int Y { get; set; }
	}

	public class Rect : Java.Lang.Object
	{
		public Rect() { }
		public Rect(int left, int top, int right, int bottom) { Set(left, top, right, bottom); }
		public int Left, Top, Right, Bottom;
		public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public int Width() { return Right - Left; }
		public int Height() { return Bottom - Top; }
		public override bool Equals(object o) { var r = o as Rect; return r != null && r.Left == Left && r.Top == Top && r.Right == Right && r.Bottom == Bottom; }
		public override int GetHashCode() { return Left ^ (Top << 8) ^ (Right << 16) ^ (Bottom << 24); }
	}

	public class Bitmap : Java.Lang.Object
	{
		internal Bitmap(int width, int height) { Width = width; Height = height; }
		public int Width { get; private set; }
		public int Height { get; private set; }
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public int InSampleSize { get; set; }
			public bool InScaled { get; set; }
			public int InDensity { get; set; }
			public int InTargetDensity { get; set; }
		}

		/// <summary>Reads the drawable's PNG header; the bitmap has its size divided by InSampleSize.</summary>
		public static Bitmap DecodeResource(Resources res, int id, Options opts)
		{
			var path = res.DrawablePath(id);
			if (!File.Exists(path))
				return null;
			var head = new byte[24];
			using (var f = File.OpenRead(path))
				if (f.Read(head, 0, 24) < 24 || head[1] != 'P' || head[2] != 'N' || head[3] != 'G')
					return null;
			int w = (head[16] << 24) | (head[17] << 16) | (head[18] << 8) | head[19];
			int h = (head[20] << 24) | (head[21] << 16) | (head[22] << 8) | head[23];
			// Android rounds InSampleSize down to a power of two and by default scales by density,
			// but this stub does neither and ignores InScaled and both densities; for example,
			// 100x60 with a sample size of 3 gives 33x20 here.
			int s = opts == null || opts.InSampleSize < 1 ? 1 : opts.InSampleSize;
			return new Bitmap(Math.Max(1, w / s), Math.Max(1, h / s));
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
	}
}
