using System;
using System.Runtime.InteropServices;

namespace SyraLin.Display
{
    /// <summary>
    /// Structure respresenting position of each element in the buffer
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
    public struct DataSignatureElement
    {
        /// <summary>
        /// Shader semantic, which will bind stream of data to the shader input, eg: POSITION
        /// </summary>
        public string Name;
        /// <summary>
        /// Byte offset from the begining of element
        /// </summary>
        public int Offset;
        /// <summary>
        /// Format of each element, float4 is common
        /// </summary>
        public Format Format;
    }

    /// <summary>
    /// Descriot of a buffer
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BufferDescription
    {
        /// <summary>
        /// Size in bytes
        /// </summary>
        public int ByteWidth;
        /// <summary>
        /// This will tell the system to prefer certain types of memory
        /// </summary>
        public Usage Usage;
        /// <summary>
        /// Flags to identify the intended use of buffer
        /// </summary>
        public Bind BindFlags;
        /// <summary>
        /// Can be None or equal to read) and write at creation
        /// </summary>
        public CPUAccess CPUAccessFlags;
        /// <summary>
        /// Any miscelaneus identifications regarding the type of buffer
        /// </summary>
        public ResourceMisc MiscFlags;
        /// <summary>
        /// Size of each elements in bytes or zero if format is known
        /// </summary>
        public int StructureByteStride;
    }
}
