/*
 * Turns device-context requests into OpenGL ES calls and leaves bound state, framebuffer
 * preparation and attribute setup to the shared Device. Every draw path first hands its inputs to
 * Device and returns without drawing when PrepareDraw reports false. Buffer mapping uses ES 3.0
 * range mapping, OES whole-buffer mapping or an unmanaged staging block, and the caller must pass
 * the returned object back to UnmapBuffer to commit the writes. Dynamic drawing is split across
 * two calls: BeginDrawDynamic hands out pointers into a reusable unmanaged block and records index
 * state in fields, and EndDrawDynamic then draws from them.
 */
using System;
using OpenTK.Graphics.ES20;
using SyraLin.Display.OpenGLES2.PipelineConfig;
using System.Runtime.InteropServices;

namespace SyraLin.Display.OpenGLES2
{
	internal class DeviceContext : IDeviceContext
	{
		/// <summary>
		/// Base of the objects MapBuffer returns: Memory is where the caller writes, and Unmap
		/// commits or releases it.
		/// </summary>
		abstract class MappedBuffer : IMappedBuffer
		{
			#region IMappedBuffer メンバ

			public IntPtr Memory
			{
				get { return m_Memory; }
			}

			#endregion

			protected IntPtr m_Memory;
			public abstract void Unmap();
		}
		class DirectMappedBuffer : MappedBuffer
		{
			Device m_Device;
			IBuffer m_Buffer;

			public DirectMappedBuffer(Device device, IBuffer buffer, IntPtr memory)
			{
				m_Device = device;
				m_Buffer = buffer;
				m_Memory = memory;
			}

			/// <summary>
			/// Rebinds the buffer before unmapping because the OES unmap acts on whatever buffer is
			/// bound to the target, and other calls may have changed that binding since MapBuffer.
			/// </summary>
			public override void Unmap()
			{
				Buffer buffer = m_Buffer as Buffer;
				m_Device.BindBuffer(buffer.BufferType, buffer.Id);
				GL.Oes.UnmapBuffer(buffer.BufferType);
			}
		}

		class DirectMappedBufferES30 : MappedBuffer
		{
			Device m_Device;
			IBuffer m_Buffer;

			public DirectMappedBufferES30(Device device, IBuffer buffer, IntPtr memory)
			{
				m_Device = device;
				m_Buffer = buffer;
				m_Memory = memory;
			}

			/// <summary>
			/// Same rebinding rule as the OES variant, using the ES 3.0 unmap entry point.
			/// </summary>
			public override void Unmap()
			{
				Buffer buffer = m_Buffer as Buffer;
				m_Device.BindBuffer(buffer.BufferType, buffer.Id);
				OpenTK.Graphics.ES30.GL.UnmapBuffer(buffer.BufferType);
			}
		}


		/// <summary>
		/// Staging path used when no direct mapping is available: the caller writes into an
		/// unmanaged block of exactly size bytes, and Unmap uploads it with BufferSubData at the
		/// stored offset and then frees it, so each instance must be unmapped exactly once.
		/// </summary>
		class CachedMappedBuffer : MappedBuffer
		{
			Device m_Device;
			IBuffer m_Buffer;
			int m_Offset;
			int m_Size;
			public CachedMappedBuffer(Device device, IBuffer buffer, int offset, int size)
			{
				m_Device = device;
				m_Buffer = buffer;
				m_Offset = offset;
				m_Size = size;
				m_Memory = Marshal.AllocHGlobal(size);
			}

			public override void Unmap()
			{
				Buffer buffer = m_Buffer as Buffer;
				m_Device.BindBuffer(buffer.BufferType, buffer.Id);
				GL.BufferSubData(buffer.BufferType, (IntPtr)m_Offset, (IntPtr)m_Size, m_Memory);
				Marshal.FreeHGlobal(m_Memory);
			}
		}


		/// <summary>
		/// Set by SetPrimitiveTopology and read by every draw call, so the topology must be set
		/// before drawing.
		/// </summary>
		protected OpenTK.Graphics.ES20.All m_CurrentPrimitiveType;
		protected Device m_Device;

		/// <summary>
		/// ダイナミックバッファのバッファに指定できるサイズ.
		/// <para>この設定値の倍数で拡張できます。</para>
		/// </summary>
		private const int DYNAMIC_BUFFER_SIZE = 10 * 1024;
		/// <summary>
		/// Unmanaged block reused across BeginDrawDynamic calls; it only grows, and it holds the
		/// vertex bytes followed directly by the index bytes.
		/// </summary>
		private IntPtr m_DynamicDrawBuffer;
		private int m_DynamicBufferSize;
		/// <summary>
		/// Index count, type and start pointer recorded by BeginDrawDynamic for EndDrawDynamic to
		/// draw with.
		/// </summary>
		private int		m_DynamicDrawIndexCount;
		private OpenTK.Graphics.ES20.All m_DynamicDrawIndexType;
		private IntPtr	m_DynamicDrawIndexBuffer;

		/// <summary>
		/// コンストラクタです.
		/// </summary>
		public DeviceContext(Device device)
		{
			m_Device = device;
		}

		#region DeviceContext Member

		/// <summary>
		/// Pins the array so the garbage collector cannot move it while the resource reads from it;
		/// dataOffset is an element index, not a byte offset, and the pin is released in finally
		/// even if the update throws.
		/// </summary>
		public void UpdateResource<T>(IResource resource, int subResource, int size, T[] data, int dataOffset = 0)
			where T : struct
		{
			GCHandle pinned = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				IntPtr memory = Marshal.UnsafeAddrOfPinnedArrayElement(data, dataOffset);
				(resource as Resource).UpdateResource(m_Device, subResource, size, memory);
			}
			finally
			{
				pinned.Free();
			}
		}

		/// <summary>
		/// Same pinning as above, for updates limited to a region of the resource.
		/// </summary>
		public void UpdateResource<T>(IResource resource, int subResource, Box area, int size, T[] data, int dataOffset = 0)
		where T : struct
		{
			GCHandle pinned = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				IntPtr memory = Marshal.UnsafeAddrOfPinnedArrayElement(data, dataOffset);
				(resource as Resource).UpdateResource(m_Device, subResource, area, size, memory);
			}
			finally
			{
				pinned.Free();
			}
		}

		public void UpdateResource(IResource resource, int subResource, int size, IntPtr data)
		{
			(resource as Resource).UpdateResource(m_Device, subResource, size, data);
		}

		public void ClearBackbuffer(float r, float g, float b, float a)
		{
			// Clears act on whichever framebuffer is bound, so Device prepares the target
			// framebuffer first.
			m_Device.PrepareFrameBuffer();
			GL.ClearColor(r, g, b, a);
			GL.Clear(ClearBufferMask.ColorBufferBit);
		}

		public void ClearDepthStencil(float depth, int stencil)
		{
			m_Device.PrepareFrameBuffer();
			// Depth clears obey the depth write mask, so Device makes sure depth writes are
			// enabled before clearing.
			m_Device.EnsureZWrite();
			GL.ClearDepth(depth);
			// A negative stencil value clears depth only; for example, -1 leaves the stencil
			// contents untouched.
			if (stencil >= 0)
			{
				GL.ClearStencil(stencil);
				GL.Clear(ClearBufferMask.DepthBufferBit | ClearBufferMask.StencilBufferBit);
			}
			else
			{
				GL.Clear(ClearBufferMask.DepthBufferBit);
			}
		}

		public void SetViewport(Viewport viewport)
		{
			// The int casts truncate the viewport fields to whole pixels.
			GL.Viewport((int)viewport.TopLeftX, (int)viewport.TopLeftY, (int)viewport.Width, (int)viewport.Height);
		}

		public void SetScissor(int top, int left, int bottom, int right)
		{
			// Converts the top-left-origin rectangle to GL's bottom-left origin; the parameter
			// order is top, left, bottom, right. With RenderTargetHeight 600, top 100, left 10,
			// bottom 300 and right 110, this calls Scissor(10, 300, 100, 200).
			GL.Scissor(left, m_Device.RenderTargetHeight - bottom, right - left, bottom - top);
		}

		public void SetRenderTarget(int slot, ITexture target, int subResource)
		{
			m_Device.SetRenderTarget(slot, target, subResource);
		}

		public void SetDepthStencil(ITexture depthStencil, int subResource)
		{
			m_Device.SetDepthStencil(depthStencil, subResource);
		}

		public void SetPipelineConfiguration(IPipelineConfiguration configuration)
		{
			m_Device.SetPipelineConfiguration(configuration as PipelineConfig.Instance);
		}

		public void SetVertexBuffer(int slot, IBuffer buffer)
		{
			m_Device.SetVertexBuffer(slot, buffer);
		}

		public void SetIndexBuffer(IBuffer buffer)
		{
			m_Device.SetIndexBuffer(buffer);
		}

		public void SetPrimitiveTopology(PrimitiveTopology topology)
		{
			PrimitiveTopology t = topology;
			switch (t)
			{
				case PrimitiveTopology.PointList:
					m_CurrentPrimitiveType = OpenTK.Graphics.ES20.All.Points;
					break;
				case PrimitiveTopology.LineList:
					m_CurrentPrimitiveType = OpenTK.Graphics.ES20.All.Lines;
					break;
				case PrimitiveTopology.LineStrip:
					m_CurrentPrimitiveType = OpenTK.Graphics.ES20.All.LineStrip;
					break;
				case PrimitiveTopology.TriangleList:
					m_CurrentPrimitiveType = OpenTK.Graphics.ES20.All.Triangles;
					break;
				case PrimitiveTopology.TriangleStrip:
					m_CurrentPrimitiveType = OpenTK.Graphics.ES20.All.TriangleStrip;
					break;
				// Any other topology falls back to points.
				default:
					m_CurrentPrimitiveType = OpenTK.Graphics.ES20.All.Points;
					break;
			}
		}

		/// <summary>
		/// The returned object's Memory points at the requested range and is meant to be written
		/// only until UnmapBuffer is called.
		/// </summary>
		public IMappedBuffer MapBuffer(IBuffer buffer, MapMode mode, int offset, int size)
		{
			Buffer buf = buffer as Buffer;
			IntPtr memory = IntPtr.Zero;
			IMappedBuffer result;

			switch (m_Device.FeatureLevel)
			{
				case FeatureLevel.ES3_0:
					m_Device.BindBuffer(buf.BufferType, buf.Id);
					// A size of 0 means up to the end of the buffer: with Size 256 and offset 64,
					// the range is 192 bytes.
					if (size == 0)
						size = (buffer as Buffer).Size - offset;
					memory = OpenTK.Graphics.ES30.GL.MapBufferRange(buf.BufferType, new IntPtr((int)offset), new IntPtr((int)size), (int)OpenTK.Graphics.ES30.BufferAccessMask.MapWriteBit);
					break;
				default:
					if (m_Device.SupportsBufferMap)
					{
						m_Device.BindBuffer(buf.BufferType, buf.Id);
						// The OES extension maps the whole buffer, so the offset is added to the
						// returned pointer instead.
						memory = GL.Oes.MapBuffer(buf.BufferType, All.WriteOnlyOes);
						if (memory != IntPtr.Zero)
							memory = memory + offset;
					}
					break;
			}
			// A zero pointer, whether the mapping failed or was not attempted, falls through to
			// the staging copy.
			if (memory != IntPtr.Zero)
			{
				switch (m_Device.FeatureLevel)
				{
					case FeatureLevel.ES3_0:
						result = new DeviceContext.DirectMappedBufferES30(m_Device, buffer, memory);
						break;
					default:
						result = new DeviceContext.DirectMappedBuffer(m_Device, buffer, memory);
						break;
				}
			}
			else
			{
				if (size == 0)
					size = (buffer as Buffer).Size - offset;
				result = new DeviceContext.CachedMappedBuffer(m_Device, buffer, offset, size);
			}
			return result;
		}

		public void UnmapBuffer(IMappedBuffer buffer)
		{
			// Accepts only objects produced by MapBuffer, since it relies on their Unmap.
			MappedBuffer buf = buffer as MappedBuffer;
			buf.Unmap();
		}

		public void Draw(int vertexCount, int startVertexLocation)
		{
			// When Device cannot prepare the pipeline, the draw is skipped with no error reported.
			if (!m_Device.PrepareDraw())
			{
				return;
			}
			GL.DrawArrays(m_CurrentPrimitiveType, startVertexLocation, vertexCount);
		}

		public void DrawIndexed(int indexCount, int startIndexLocation, int baseVertexLocation)
		{
			if (!m_Device.PrepareDraw())
			{
				return;
			}
			All type;
			int offset;
			// SetIndexBuffer() yields the format of the bound index buffer, and the start index
			// becomes a byte offset, so startIndexLocation 10 with 16-bit indices gives offset 20.
			// Any other format draws nothing.
			switch (m_Device.SetIndexBuffer())
			{
				case Format.R16_UInt:
					type = OpenTK.Graphics.ES20.All.UnsignedShort;
					offset = startIndexLocation * 2;
					break;
				case Format.R32_UInt:
					type = OpenTK.Graphics.ES20.All.UnsignedInt;
					offset = startIndexLocation * 4;
					break;
				default:
					return;
			}
			GL.DrawElements(m_CurrentPrimitiveType, indexCount, type, new IntPtr(offset));
		}

		public void Draw(IDataSignature signature, int vertexCount, byte[] data)
		{
			// The streaming data goes to Device before PrepareDraw so the attribute setup can
			// point at it; drawing starts at vertex 0.
			m_Device.SetVertexStreaming(signature as DataSignature, vertexCount, data);
			if (!m_Device.PrepareDraw())
			{
				return;
			}
			GL.DrawArrays(m_CurrentPrimitiveType, 0, vertexCount);
		}

		public void DrawQuads(IDataSignature signature, int count, byte[] data, bool twoSide = false)
		{
			// Each quad takes four vertices and six indices from the shared quad index buffer, and
			// twoSide doubles the index count. For 3 quads that is 12 vertices and 18 indices, or
			// 36 indices with twoSide.
			m_Device.SetVertexStreaming(signature as DataSignature, count * 4, data);
			m_Device.SetQuadIndexBuffer(twoSide);

			if (!m_Device.PrepareDraw())
			{
				return;
			}
			if (twoSide)
				GL.DrawElements(m_CurrentPrimitiveType, count * 6 * 2, All.UnsignedShort, new IntPtr(0));
			else
				GL.DrawElements(m_CurrentPrimitiveType, count * 6, All.UnsignedShort, new IntPtr(0));
		}


		/// <summary>
		/// Sizes the vertex and index regions: 100 vertices of stride 20 give 2000 bytes and 300
		/// 16-bit indices give 600, 2600 in all. An index format other than 16 or 32 bits gives an
		/// index region of zero bytes.
		/// </summary>
		public void BeginDrawDynamic(IDataSignature signature, int vertexCount, Format indexFormat,
			int indexCount, out IntPtr vertexData, out IntPtr indexData)
		{
			DataSignature ds = signature as DataSignature;
			int vertexSize = vertexCount * ds.Stride;
			int indexSize = 0;
			switch (indexFormat)
			{
				case Format.R16_UInt:
					indexSize = indexCount * 2;
					m_DynamicDrawIndexType = All.UnsignedShort;
					break;
				case Format.R32_UInt:
					indexSize = indexCount * 4;
					m_DynamicDrawIndexType = All.UnsignedInt;
					break;
				default:
					break;
			}
			int size = vertexSize + indexSize;

			// When the block is too small (it starts at size 0), the new size is rounded up to the
			// next multiple of DYNAMIC_BUFFER_SIZE above size: 2600 becomes 10240, and exactly
			// 10240 becomes 20480.
			if (size > m_DynamicBufferSize)
			{
				// 調整
				size = (size / DYNAMIC_BUFFER_SIZE + 1) * 10 * 1024;
				// The old block is freed, not copied, so pointers handed out by earlier calls
				// become invalid.
				if (m_DynamicDrawBuffer != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(m_DynamicDrawBuffer);
					m_DynamicDrawBuffer = IntPtr.Zero;
				}
				m_DynamicDrawBuffer = Marshal.AllocHGlobal(size);
				m_DynamicBufferSize = size;
			}
			vertexData = m_DynamicDrawBuffer;
			// The indices sit right after the vertices in the same block, and the caller fills
			// both before EndDrawDynamic.
			indexData = m_DynamicDrawBuffer + vertexSize;

			m_DynamicDrawIndexCount = indexCount;
			m_DynamicDrawIndexBuffer = indexData;

			// Device receives the vertex pointer as client memory for the later attribute setup.
			m_Device.SetDynamicVertexData(ds, vertexData);
		}

		public void EndDrawDynamic()
		{
			if (!m_Device.PrepareDraw())
			{
				return;
			}
			// Unbinding the element array buffer makes GL read the index pointer as client memory
			// rather than as an offset into a bound index buffer.
			m_Device.BindBuffer(All.ElementArrayBuffer, 0);
			GL.DrawElements(m_CurrentPrimitiveType, m_DynamicDrawIndexCount, m_DynamicDrawIndexType, m_DynamicDrawIndexBuffer);
		}

		#endregion
	}
}
