// Stand-in for SharpFont (old API, 26.6 metrics as int): the members GlyphRasterEngine calls, handing on to FreeType (libfreetype.so.6). LP64 Linux layouts.
using System;
using System.Runtime.InteropServices;

namespace SharpFont
{
	[Flags]
	public enum LoadFlags { Default = 0, Color = 1 << 20 }
	public enum LoadTarget { Normal = 0 }
	public enum RenderMode { Normal = 0 }
	[Flags]
	public enum FaceFlags : long { FixedSizes = 1 << 1, Color = 1 << 14 }

	public class Library
	{
		internal IntPtr Reference;

		public Library()
		{
			FT.Check(FT.FT_Init_FreeType(out Reference));
		}
	}

	public class Face : IDisposable
	{
		IntPtr m_Face;
		IntPtr m_Memory;

		/// <summary>FreeType reads the face from the memory while it lives, so the bytes are copied out of the managed heap.</summary>
		public Face(Library library, byte[] file, int faceIndex)
		{
			m_Memory = Marshal.AllocHGlobal(file.Length);
			Marshal.Copy(file, 0, m_Memory, file.Length);
			int error = FT.FT_New_Memory_Face(library.Reference, m_Memory, file.Length, faceIndex, out m_Face);
			if (error != 0)
			{
				Marshal.FreeHGlobal(m_Memory);
				m_Memory = IntPtr.Zero;
				FT.Check(error);
			}
		}

		public Face(Library library, string path, int faceIndex)
		{
			FT.Check(FT.FT_New_Face(library.Reference, path, faceIndex, out m_Face));
		}

		internal IntPtr Reference { get { return m_Face; } }
		FT.FaceRec Rec { get { return Marshal.PtrToStructure<FT.FaceRec>(m_Face); } }

		public FaceFlags FaceFlags { get { return (FaceFlags)(long)Rec.face_flags; } }
		public bool HasFixedSizes { get { return (FaceFlags & FaceFlags.FixedSizes) != 0; } }
		public GlyphSlot Glyph { get { return new GlyphSlot(Rec.glyph); } }

		public uint GetCharIndex(uint charCode) { return FT.FT_Get_Char_Index(m_Face, charCode); }
		public void LoadGlyph(uint glyphIndex, LoadFlags flags, LoadTarget target) { FT.Check(FT.FT_Load_Glyph(m_Face, glyphIndex, (int)flags | (int)target)); }
		public void SelectSize(int strikeIndex) { FT.Check(FT.FT_Select_Size(m_Face, strikeIndex)); }
		public void SetCharSize(int charWidth, int charHeight, uint horizontalResolution, uint verticalResolution) { FT.Check(FT.FT_Set_Char_Size(m_Face, charWidth, charHeight, horizontalResolution, verticalResolution)); }

		public void Dispose()
		{
			if (m_Face != IntPtr.Zero)
				FT.FT_Done_Face(m_Face);
			m_Face = IntPtr.Zero;
			if (m_Memory != IntPtr.Zero)
				Marshal.FreeHGlobal(m_Memory);
			m_Memory = IntPtr.Zero;
		}
	}

	/// <summary>A size object of a face; Activate makes it the face's current size.</summary>
	public class FTSize : IDisposable
	{
		IntPtr m_Size;

		public FTSize(Face parent) { FT.Check(FT.FT_New_Size(parent.Reference, out m_Size)); }
		public void Activate() { FT.Check(FT.FT_Activate_Size(m_Size)); }
		public void Dispose()
		{
			if (m_Size != IntPtr.Zero)
				FT.FT_Done_Size(m_Size);
			m_Size = IntPtr.Zero;
		}
	}

	public class GlyphSlot
	{
		IntPtr m_Slot;

		internal GlyphSlot(IntPtr slot) { m_Slot = slot; }
		FT.GlyphSlotRec Rec { get { return Marshal.PtrToStructure<FT.GlyphSlotRec>(m_Slot); } }

		public GlyphMetrics Metrics { get { return new GlyphMetrics(Rec.metrics); } }
		public FTBitmap Bitmap { get { return new FTBitmap(Rec.bitmap); } }
		public void RenderGlyph(RenderMode mode) { FT.Check(FT.FT_Render_Glyph(m_Slot, (int)mode)); }
	}

	/// <summary>Metrics in 26.6 fixed point.</summary>
	public class GlyphMetrics
	{
		FT.GlyphMetricsRec m_Rec;

		internal GlyphMetrics(FT.GlyphMetricsRec rec) { m_Rec = rec; }
		public int Width { get { return (int)m_Rec.width; } }
		public int Height { get { return (int)m_Rec.height; } }
		public int HorizontalBearingX { get { return (int)m_Rec.horiBearingX; } }
		public int HorizontalBearingY { get { return (int)m_Rec.horiBearingY; } }
		public int HorizontalAdvance { get { return (int)m_Rec.horiAdvance; } }
	}

	public class FTBitmap
	{
		FT.BitmapRec m_Rec;

		internal FTBitmap(FT.BitmapRec rec) { m_Rec = rec; }
		public int Rows { get { return (int)m_Rec.rows; } }
		public int Width { get { return (int)m_Rec.width; } }
		public IntPtr Buffer { get { return m_Rec.buffer; } }
	}

	static class FT
	{
		const string Lib = "libfreetype.so.6";

		/// <summary>
		/// A failing FreeType call surfaces here as an InvalidOperationException carrying the error
		/// number, unlike SharpFont, which throws its own FreeTypeException.
		/// </summary>
		internal static void Check(int error)
		{
			if (error != 0)
				throw new InvalidOperationException("FreeType error " + error);
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct GlyphMetricsRec { public nint width, height, horiBearingX, horiBearingY, horiAdvance, vertBearingX, vertBearingY, vertAdvance; }

		[StructLayout(LayoutKind.Sequential)]
		internal struct BitmapRec { public uint rows, width; public int pitch; public IntPtr buffer; public ushort num_grays; public byte pixel_mode, palette_mode; public IntPtr palette; }

		/// <summary>FT_FaceRec up to its glyph slot.</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct FaceRec
		{
			public nint num_faces, face_index, face_flags, style_flags, num_glyphs;
			public IntPtr family_name, style_name;
			public int num_fixed_sizes;
			public IntPtr available_sizes;
			public int num_charmaps;
			public IntPtr charmaps, generic_data, generic_finalizer;
			public nint bbox_xMin, bbox_yMin, bbox_xMax, bbox_yMax;
			public ushort units_per_EM;
			public short ascender, descender, height, max_advance_width, max_advance_height, underline_position, underline_thickness;
			public IntPtr glyph;
		}

		/// <summary>FT_GlyphSlotRec up to its bitmap.</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct GlyphSlotRec
		{
			public IntPtr library, face, next;
			public uint glyph_index;
			public IntPtr generic_data, generic_finalizer;
			public GlyphMetricsRec metrics;
			public nint linearHoriAdvance, linearVertAdvance, advance_x, advance_y;
			public int format;
			public BitmapRec bitmap;
		}

		[DllImport(Lib)] internal static extern int FT_Init_FreeType(out IntPtr library);
		[DllImport(Lib)] internal static extern int FT_New_Face(IntPtr library, string filepathname, nint face_index, out IntPtr face);
		[DllImport(Lib)] internal static extern int FT_New_Memory_Face(IntPtr library, IntPtr file_base, nint file_size, nint face_index, out IntPtr face);
		[DllImport(Lib)] internal static extern int FT_Done_Face(IntPtr face);
		[DllImport(Lib)] internal static extern uint FT_Get_Char_Index(IntPtr face, nuint charcode);
		[DllImport(Lib)] internal static extern int FT_Load_Glyph(IntPtr face, uint glyph_index, int load_flags);
		[DllImport(Lib)] internal static extern int FT_Select_Size(IntPtr face, int strike_index);
		[DllImport(Lib)] internal static extern int FT_Set_Char_Size(IntPtr face, nint char_width, nint char_height, uint horz_resolution, uint vert_resolution);
		[DllImport(Lib)] internal static extern int FT_New_Size(IntPtr face, out IntPtr size);
		[DllImport(Lib)] internal static extern int FT_Activate_Size(IntPtr size);
		[DllImport(Lib)] internal static extern int FT_Done_Size(IntPtr size);
		[DllImport(Lib)] internal static extern int FT_Render_Glyph(IntPtr slot, int render_mode);
	}
}
