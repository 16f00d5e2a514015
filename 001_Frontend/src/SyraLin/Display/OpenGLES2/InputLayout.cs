/*
 * Applies one vertex layout to GL by matching each attribute index to a Device vertex buffer slot,
 * which holds either a GL buffer or pinned client memory. Device keeps the attribute state last
 * sent to GL, so the pointer, enable and disable calls are issued only when that state changes.
 */
using System;
using OpenTK.Graphics.ES20;
using System.Runtime.InteropServices;

namespace SyraLin.Display.OpenGLES2
{
	/// <summary>
	/// 入力レイアウトです.
	/// </summary>
	internal class InputLayout
	{
		/// <summary>
		/// Settings for one attribute, whose index is its position in the array: source slot,
		/// component count, component type, normalization and byte offset within a vertex.
		/// </summary>
		public struct InputMapping
		{
			public int m_BufferSlot;
			public int m_Size;
			public OpenTK.Graphics.ES20.All m_DataType;
			public bool m_Normalized;
			public int m_Offset;
		}

		protected InputMapping[] m_Mapping;

		public InputLayout(InputMapping[] mapping)
		{
			m_Mapping = mapping;
		}

		public bool Activate(Device device)
		{
			var activeAttributs = device.ActiveVertexAttributSetup;
			for (int i = 0; i < m_Mapping.Length; i++)
			{
				if (!activeAttributs[i].m_Active)
				{
					GL.EnableVertexAttribArray(i);
					activeAttributs[i].m_Active = true;
				}
				int bufferSlot = m_Mapping[i].m_BufferSlot;
				int stride = device.VertexBufferSlots[bufferSlot].m_Signature.Stride;
				IntPtr offset = new IntPtr(m_Mapping[i].m_Offset);

				int bufferId;
				IBuffer buffer = device.VertexBufferSlots[bufferSlot].m_Buffer;
				if (buffer == null)
				{
					// A slot without a buffer reads client memory: its managed data is pinned once
					// and the handle is kept in the slot, and the offset becomes an absolute
					// pointer with buffer 0.
					if (device.VertexBufferSlots[bufferSlot].m_DirectDataPtr == IntPtr.Zero)
					{
						var data = device.VertexBufferSlots[bufferSlot].m_DirectData;
						if (data != null)
						{
							GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
							device.VertexBufferSlots[bufferSlot].m_DirectDataHandle = handle;
							device.VertexBufferSlots[bufferSlot].m_DirectDataPtr = handle.AddrOfPinnedObject();
						}
					}
					offset = device.VertexBufferSlots[bufferSlot].m_DirectDataPtr + offset.ToInt32();
					bufferId = 0;
				}
				else
				{
					bufferId = ((Buffer)buffer).Id;
					// A buffer without a valid id makes the whole activation return false;
					// attributes before it have already been updated.
					if (bufferId <= 0)
						return false;
				}

				if (
					activeAttributs[i].m_BufferId != bufferId ||
					activeAttributs[i].m_DataType != m_Mapping[i].m_DataType ||
					activeAttributs[i].m_Normalized != m_Mapping[i].m_Normalized ||
					activeAttributs[i].m_Offset != offset ||
					activeAttributs[i].m_Size != m_Mapping[i].m_Size ||
					activeAttributs[i].m_Stride != stride
					)
				{
					activeAttributs[i].m_BufferId = bufferId;
					activeAttributs[i].m_DataType = m_Mapping[i].m_DataType;
					activeAttributs[i].m_Normalized = m_Mapping[i].m_Normalized;
					activeAttributs[i].m_Offset = offset;
					activeAttributs[i].m_Size = m_Mapping[i].m_Size;
					activeAttributs[i].m_Stride = stride;

					device.BindBuffer(All.ArrayBuffer, bufferId);

					GL.VertexAttribPointer(i, activeAttributs[i].m_Size, activeAttributs[i].m_DataType, activeAttributs[i].m_Normalized, stride, activeAttributs[i].m_Offset);
				}
			}
			// Attributes beyond this layout that are still enabled are disabled, so they don't
			// feed stale data.
			for (int i = m_Mapping.Length; i < activeAttributs.Length; i++)
			{
				if (activeAttributs[i].m_Active)
				{
					GL.DisableVertexAttribArray(i);
					activeAttributs[i].m_Active = false;
				}
			}

			return true;
		}
	}
}
