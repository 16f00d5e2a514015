using System;
using System.Runtime.InteropServices;

namespace SyraLin.Display
{
    /// <summary>
    /// Flags, which can be ORed together to select the usage of each resource and the way to access it from GPU.
    /// </summary>
    [Flags]
    public enum Bind
    {
        /// <summary>
        /// Vertex buffer resource
        /// </summary>
        VertexBuffer = 1,
        /// <summary>
        /// Index buffer resource
        /// </summary>
        IndexBuffer = 2,
        /// <summary>
        /// Shader resource
        /// </summary>
        ShaderResource = 8,
        /// <summary>
        /// If the resource should be bound as render target, texture creation is required.
        /// </summary>
        RenderTarget = 32,
        /// <summary>
        /// If the resource should be bound as depth stencil, texture creation is required.
        /// </summary>
        DepthStencil = 64
    }

    /// <summary>
    /// Represents boundaries of a box rectangle, such as volume, that start on zero and ends with the size of the box - 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Box
    {
        /// <summary>
        /// Each axis is a pair of start and end values, per the Box summary.
        /// </summary>
        public int Left, Right;

        public int Top, Bottom;

        public int Near, Far;
    }

    /// <summary>
    /// Access to device context (for single context devices known as the immediate context) for GPU and driver commands.
    /// </summary>
    public interface IDeviceContext
    {
        /// <summary>Update resource</summary>
        /// <param name="resource">Resource to update</param>
        /// <param name="subResource">Not used</param>
        /// <param name="size">Count of byte to update</param>
        /// <param name="data">Data to copy</param>
        void UpdateResource<T>(IResource resource, int subResource, int size, T[] data, int dataOffset = 0) where T : struct;

        /// <summary>Update resource</summary>
        /// <param name="resource">Resource to update</param>
        /// <param name="subResource">Not used</param>
        /// <param name="area">Area to update</param>
        /// <param name="size">Count of byte to update</param>
        /// <param name="data">Data to copy</param>
        void UpdateResource<T>(IResource resource, int subResource, Box area, int size, T[] data, int dataOffset = 0) where T : struct;

        /// <summary>Update resource</summary>
        /// <param name="resource">Resource to update</param>
        /// <param name="subResource">Not used</param>
        /// <param name="size">Count of byte to update</param>
        /// <param name="data">Data to copy</param>
        void UpdateResource(IResource resource, int subResource, int size, IntPtr data);

        /// <summary>
        /// Clear current render target with a uniform color
        /// </summary>
        /// <param name="r">Red value</param>
        /// <param name="g">Green value</param>
        /// <param name="b">Blur value</param>
        /// <param name="a">Alpha value</param>
        void ClearBackbuffer(float r, float g, float b, float a);
        /// <summary>
        /// Clears depth stencil of current render target with a uniform depth/stencil value
        /// </summary>
        /// <param name="depth"></param>
        /// <param name="stencil"></param>
        void ClearDepthStencil(float depth, int stencil);

        /// <summary>
        /// Sets pipeline state for current device which will stay constant until another call.
        /// </summary>
        /// <param name="configuration">Pipeline configuration described by information such as blending operation or rasterizer flags</param>
        void SetPipelineConfiguration (IPipelineConfiguration configuration);
        /// <summary>
        /// Provides visible area dimensions for rasterizer outputing
        /// </summary>
        /// <param name="viewport">Viewport dimensions, e.g. screen resolution</param>
        void SetViewport(Viewport viewport);
        /// <summary>
        /// Sets rectangle in window coordinates for set ViewPort, outside of the rectangle will be litter rastered.
        /// </summary>
        /// <param name="left">Left coordinate</param>
        /// <param name="top">Top coordinate</param>
        /// <param name="right">Right coordinate</param>
        /// <param name="bottom">Bottom coordinate</param>
        void SetScissor(int top, int left, int bottom, int right);
        /// <summary>
        /// Selects active render target, usually a texture with Bind.RenderTarget flag or a back buffer texture of a SwapChain.
        /// </summary>
        /// <param name="target">Texture with RenderTarget binding</param>
        void SetRenderTarget(int slot, ITexture target, int subResource);
        /// <summary>
        /// Selects active depth stencil, which is required for depth based sorting and clipping. Is usually an ownde of the SwapChain.
        /// </summary>
        /// <param name="depthStencil">Texture with DepthStencil binding</param>
        void SetDepthStencil(ITexture depthStencil, int subResource);
        /// <summary>
        /// Binds geometry buffer as input what is require for draw operation.
        /// Vertex buffer can hold more complex data for user defined shader inputs.
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="buffer">Geometry buffer, usually ID3D11VertexBuffer to DirectX</param>
        void SetVertexBuffer(int slot, IBuffer buffer);
        /// <summary>
        /// Binds vertex data connectivity buffer as input what is require for draw operation.
        /// In general extremely fast access buffer for runtime data update.
        /// </summary>
        /// <param name="buffer"></param>
        void SetIndexBuffer(IBuffer buffer);
        /// <summary>
        /// Sets topology aka primitive connectivity for current draw operation.
        /// It tells if vertex buffer should be interpreted as a list of points, lines, triangles or quads, for which format it may also require data to be uniform in size/contain neighbours.
        /// </summary>
        /// <param name="topology">Primitive connectivity</param>
        void SetPrimitiveTopology(PrimitiveTopology topology);
        /// <summary>
        /// Maps CPU accessible memory of the buffer to be used for update or read operations.
        /// Use this every time you plan to update content of the resource.
        /// </summary>
        /// <param name="buffer">Buffer resource</param>
        /// <param name="mode">Read/write mode you need</param>
        /// <param name="offset">Data start offset in bytes</param>
        /// <param name="size">Data range offset in bytes</param>
        IMappedBuffer MapBuffer(IBuffer buffer, MapMode mode, int offset, int size);
        /// <summary>
        /// Unmaps buffer memory which will make it possible for re-mapping and perfrom another CPU/GPU operations (read/update/draw)
        /// </summary>
        /// <param name="buffer">Buffer being unmaped</param>
        void UnmapBuffer(IMappedBuffer buffer);
        /// <summary>
        /// Draws primitives from incoming vertices based on currently bound Index and Vertex buffers.
        /// Vertex format is determined by current shaders runing in the pipeline.
        /// </summary>
        /// <param name="vertexCount">Count of vertices in index list</param>
        /// <param name="startVertexLocation"></param>
        void Draw(int vertexCount, int startVertexLocation);
        /// <summary>
        /// Draws primitives indexed data from vertices in vertex buffer directly.
        /// Index and Vertex buffer need to be bound before call.
        /// </summary>
        /// <param name="indexCount">Count of indices for vertex pick</param>
        /// <param name="startIndexLocatioon"></param>
        /// <param name="baseVertexLocation"></param>
        void DrawIndexed(int indexCount, int startIndexLocatioon, int baseVertexLocation);
        /// <summary>
        /// Accelerated NUI draw routine type of drawcall providing full linear data processing.
        /// </summary>
        /// <param name="vertexCount"></param>
        void Draw(IDataSignature signature, int vertexCount, byte[] data);
        /// <summary>
        /// Accelerated NUI draw call which will automatically create indexes for each 4 vertices
        /// </summary>
        /// <param name="signature"></param>
        /// <param name="count"></param>
        /// <param name="data"></param>
        void DrawQuads(IDataSignature signature, int count, byte[] data, bool twoSide = false);
        /// <summary>
        /// General support for dynamic draw call which will allow separate filling of vertex/pixel shader data.
        /// </summary>
        /// <param name="signature"></param>
        /// <param name="vertexCount"></param>
        /// <param name="indexFormat"></param>
        /// <param name="indexCount"></param>
        /// <param name="vertexData"></param>
        /// <param name="pixelData"></param>
        void BeginDrawDynamic(IDataSignature signature, int vertexCount, Format indexFormat, int indexCount, out IntPtr vertexData, out IntPtr pixelData);
        /// <summary>
        /// Call to start rendering of previously prepared dynamic vertex/pixel data.
        /// </summary>
        void EndDrawDynamic();
    }

}
