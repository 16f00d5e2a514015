using System;
using System.Runtime.InteropServices;

namespace SyraLin.Display
{
    /// <summary>
    /// Pixel color representation
    /// </summary>
    public enum Format 
    {
        /// <summary>
        /// Numbered implicitly after Unknown = 0, so new formats go at the end to keep the existing
        /// values.
        /// </summary>
        Unknown = 0,
        // Mostly used vertex buffer formats 
        R32_Float,
        R32G32_Float,
        R32G32B32_Float,
        R32G32B32A32_Float,
        R16_UInt,
        R8G8B8_UNorm,
        R8G8B8A8_UNorm,
        R32_UInt,
        R32G32_UInt,
        R32G32B32_UInt,
        R32G32B32A32_UInt,
        B8G8R8A8_UNorm,
        R8_UInt,
        R8G8_UInt,
        R8G8B8_UInt,
        R8G8B8A8_UInt,
        /// <summary>
        /// Compressed formats. Check IDevice.IsCompressionSupported before use.
        /// </summary>
        ETC1,
        ETC1_ALPHA,
        PVR1_RGBA4,

        DXT1, // usually not available
        DXT3, // usually available
        DXT5, // usually available

        /// <summary>
        /// Depth-stencil format: 24 bits of depth and 8 of stencil.
        /// </summary>
        D24UNormS8UInt
    }

    /// <summary>
    /// An enumeration for the most used texture filters. Cheaper filters can be 
    /// substituted for more expensive ones if the hardware doesn't support that
    /// type of filter.
    /// </summary>
    public enum Filter
    {
        /// <summary>
        /// Bit-encoded: 1 makes mip filtering linear, 4 makes magnification linear and 16 makes
        /// minification linear. For example 1 + 4 + 16 = 21 is MinMagMipLinear.
        /// </summary>
        MinMagMipPoint = 0,
        MinMagPointMipLinear = 1,
        MinPointMagLinearMipPoint = 4,
        MinPointMagMipLinear = 5,
        MinLinearMagMipPoint = 16,
        MinLinearMagPointMipLinear = 17,
        MinMagLinearMipPoint = 20,
        /// <summary>
        /// 85 is 21 plus 64, all-linear with the anisotropic bit set.
        /// </summary>
        MinMagMipLinear = 21
        , Anisotropic = 85
    }

    /// <summary>
    /// This enum determines if a buffer will have CPU access for reading, writing, both or none.
    /// </summary>
    [Flags]
    public enum CPUAccess
    {
        /// <summary>
        /// Flags, so Read | Write (3) requests both.
        /// </summary>
        None = 0,
        Read = 1,
        Write = 2,
    }


    /// <summary>
    /// Not a flags enum. ReadWrite is its own value, 3, and WriteDiscard and WriteNoOverwrite are
    /// distinct values too.
    /// </summary>
    public enum MapMode
    {
        Read = 1,
        Write = 2,
        ReadWrite = 3,
        WriteDiscard = 4,
        WriteNoOverwrite = 5
    }

    /// <summary>
    /// Enum for the possible types of miscellaneous resources
    /// AutoReset|Shared can be used
    /// </summary>
    /// <remarks>
    /// AutoReset tell the system that the resource will be automatically reset when device is lost, eg. on application
    /// suspend/resume cycle
    /// </remarks>
    [Flags]
    public enum ResourceMisc
    {
        /// <summary>
        /// Flags. AutoReset | Shared, with value 3, is allowed.
        /// </summary>
        None = 0,
        Shared = 1,
        AutoReset = 2,
    }

    /// <summary>
    /// Tells how the vertex stream is grouped into primitives. Undefined is the zero default.
    /// </summary>
    public enum PrimitiveTopology
    {
        Undefined = 0,
        PointList = 1,
        LineList = 2,
        LineStrip = 3,
        TriangleList = 4,
        TriangleStrip = 5
    }

    #region Struct Texture2DDescription
	/// <summary>
	/// This struct defines the texture description
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Texture2DDescription 
	{
		/// <summary>
		/// The width of the texture
		/// </summary>
		public int Width;
		/// <summary>
		/// The height of the texture
		/// </summary>
		public int Height;

		/// <summary>
		/// The number of mipmap levels, or 0 for some of the types of 
		/// resources that don't require multiple mipmap levels. 
		/// To generate a full set of mipmaps, supply a zero value.
		/// </summary>
		public int MipLevels;

		/// <summary>
		/// To create a texture array, use this to set the number of textures in 
		/// the array (each textures has to be of the same size and same format).
		/// </summary>
		public int ArraySize;

        /// <summary>
        /// Defines layout and type of eatch pixel of the texture.
        /// </summary>
		public Format Format;
		/// <summary>
		/// This field is used to determine the class of memory used to create the Texture2D.
		/// </summary>
		public Usage Usage;

		/// <summary>
		/// This field is used to determine the types of resources in the pipeline that this Texture2D will bind to. 
		/// </summary>
		public Bind BindFlags;


		/// <summary>
		/// This enum determines if a Texture2D will have CPU access for reading, writing, both or none.
		/// This is useful if the textures is used for texture atlas.
		/// </summary>
		/// <see cref="Usage"/>
		/// <see cref="CPUAccess"/>
		public CPUAccess CPUAccessFlags;

        /// <summary>
		/// Usually None or Shared and does not include Buffer 
        /// Use AutoReset flag to hint the system that the resource will be automatically
        /// reset when device is lost.
        /// AutoReset|Shared can be used
		/// </summary>
		public ResourceMisc MiscFlags;
	}
    #endregion

    /// <summary>
    /// Memory class for a resource. Default is the zero value, used when no usage is set.
    /// </summary>
    public enum Usage
    {
        Default = 0,
        Immutable = 1,
        Dynamic = 2,
        Staging = 3
    }
}
