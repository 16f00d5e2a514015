/*
 * Wraps one GL texture object, or two for ETC1_ALPHA, where a second object of the same format and
 * size holds a second layer. Reset creates the storage and filtering from a description,
 * UpdateResource uploads whole mip levels or sub-rectangles, and Purge deletes the objects and
 * unregisters them from Device. Each GL operation binds on texture unit 0 and then rebinds
 * Device.TextureSlots[0], so the device's record of that unit's binding stays true. Textures
 * created with AutoReset are registered with Device, and FireReset calls the stored handler so
 * their content can be uploaded again.
 */
using System;
using System.Linq;
using OpenTK.Graphics.ES20;


namespace SyraLin.Display.OpenGLES2
{
	internal class Texture2D : Resource, ITexture2D
	{
		/// <summary>
		/// -1 marks that no GL texture object exists; m_Id2 stays -1 unless the format is
		/// ETC1_ALPHA.
		/// </summary>
		protected int m_Id = -1;
		protected int m_Id2 = -1;
		protected OpenTK.Graphics.ES20.All m_Format;

		protected int m_Width;
		protected int m_Height;
		protected int m_MipMaps;
		protected Device m_Device;
		protected Sampler m_Sampler;

		protected AfterReset m_ResetHandler;


		public Texture2D(Device device)
		{
			m_Device = device;
			m_Device.AddTextureId(m_Id);
		}

		#region ITexture2D メンバ

		public void Dispose()
		{
			Purge();
			m_ResetHandler = null;
		}

		public ISampler Sampler
		{
			set
			{
				var sampler = value as Sampler;
				// Assigning the same sampler again does nothing; a new sampler is applied at once
				// to the existing texture objects.
				if (m_Sampler == sampler)
					return;

				m_Sampler = sampler;
				SetSampler();
			}
		}

		public void SetAutoResetHandler(AfterReset handler)
		{
			m_ResetHandler = handler;
		}

		/// <summary>
		/// Each id is set to -1 after deletion, so a second Purge deletes nothing twice.
		/// </summary>
		public void Purge()
		{
			if (m_Id != -1)
			{
				m_Device.RemoveTextureId(m_Id);
				GL.DeleteTexture(m_Id);
				m_Id = -1;
			}
			if (m_Id2 != -1)
			{
				m_Device.RemoveTextureId(m_Id2);
				GL.DeleteTexture(m_Id2);
				m_Id2 = -1;
			}
			m_Device.RemoveAutoResetTexture(this);
		}

		#endregion

		/// <summary>
		/// テクスチャを再構築します.
		/// </summary>
		public void Reset(Texture2DDescription description)
		{


			// Creation runs inside Device's resource creation context, which is disposed when the
			// block ends, early returns included.
			using (m_Device.GetResourceCreationContext())
			{

				// Only default-usage textures bound as shader resources are created; any other
				// description returns before storage is made or auto-reset is registered.
				if (description.Usage != Usage.Default)
					return;
				if ((description.BindFlags & Bind.ShaderResource) == 0)
					return;

				m_Width = description.Width;
				m_Height = description.Height;
				m_MipMaps = description.MipLevels;
				m_Format = m_Device.ConvertTextureFormat(description.Format);
				bool isETC1Alpha = false;

				switch(description.Format)
				{
					case Format.ETC1_ALPHA:
						isETC1Alpha = true;
						break;

				}


				m_Id = m_Device.GenerateTexture(m_Format, description.Width, description.Height);

				if(isETC1Alpha)
				{
					m_Id2 = m_Device.GenerateTexture(m_Format, description.Width, description.Height);
				}

				if (m_Sampler != null)
					SetSampler();
				else
					SetDefaultFilter();

				// Restores the binding Device expects on unit 0 after generation and filter setup.
				GL.BindTexture(OpenTK.Graphics.ES20.TextureTarget.Texture2D, m_Device.TextureSlots[0]);
			}

			// Registration happens after the creation context closes, and Device receives this
			// texture together with its description.
			if ((description.MiscFlags & ResourceMisc.AutoReset) != 0)
			{
				m_Device.AddAutoResetTexture(this, description);
			}
		}

		/// <summary>
		/// Applies the sampler to both layers, telling it whether more than one mip level exists,
		/// or falls back to the default filter when no sampler is set.
		/// </summary>
		protected void SetSampler()
		{
			GL.ActiveTexture(OpenTK.Graphics.ES20.TextureUnit.Texture0);
			GL.BindTexture(OpenTK.Graphics.ES20.TextureTarget.Texture2D, m_Id);
			if(m_Sampler != null)
			{
				m_Sampler.SetToTexture(m_MipMaps > 1);

				if(GetSecondaryLayerObjectId() != -1)
				{
					GL.BindTexture(OpenTK.Graphics.ES20.TextureTarget.Texture2D, GetSecondaryLayerObjectId());
					m_Sampler.SetToTexture(m_MipMaps > 1);
				}
			}
			else
			{
				SetDefaultFilter();
			}
			GL.BindTexture(OpenTK.Graphics.ES20.TextureTarget.Texture2D, m_Device.TextureSlots[0]);
		}

		/// <summary>
		/// デフォルトのフィルター設定.
		/// </summary>
		public virtual void SetDefaultFilter()
		{
			GL.ActiveTexture(OpenTK.Graphics.ES20.TextureUnit.Texture0);

			if (m_Id != 0)
			{
				GL.BindTexture(OpenTK.Graphics.ES20.TextureTarget.Texture2D, m_Id);
				SetDefaultFilterInternal();
			}
			if(m_Id2 != -1)
			{
				GL.BindTexture(OpenTK.Graphics.ES20.TextureTarget.Texture2D, m_Id2);
				SetDefaultFilterInternal();
			}
		}

		/// <summary>
		/// デフォルトのフィルター設定.
		/// </summary>
		protected void SetDefaultFilterInternal()
		{
			// A single level uses linear filtering without mipmaps; any other MipLevels value, 0
			// included, uses trilinear filtering. Both axes clamp to the edge.
			if (m_MipMaps == 1)
			{
				GL.TexParameter(OpenTK.Graphics.ES20.TextureTarget.Texture2D, OpenTK.Graphics.ES20.TextureParameterName.TextureMinFilter, (int)OpenTK.Graphics.ES20.TextureMagFilter.Linear);
				GL.TexParameter(OpenTK.Graphics.ES20.TextureTarget.Texture2D, OpenTK.Graphics.ES20.TextureParameterName.TextureMagFilter, (int)OpenTK.Graphics.ES20.TextureMagFilter.Linear);
			}
			else
			{
				GL.TexParameter(OpenTK.Graphics.ES20.TextureTarget.Texture2D, OpenTK.Graphics.ES20.TextureParameterName.TextureMinFilter, (int)OpenTK.Graphics.ES20.TextureMinFilter.LinearMipmapLinear);
				GL.TexParameter(OpenTK.Graphics.ES20.TextureTarget.Texture2D, OpenTK.Graphics.ES20.TextureParameterName.TextureMagFilter, (int)OpenTK.Graphics.ES20.TextureMagFilter.Linear);
			}
			GL.TexParameter(OpenTK.Graphics.ES20.TextureTarget.Texture2D, OpenTK.Graphics.ES20.TextureParameterName.TextureWrapS, (int)OpenTK.Graphics.ES20.TextureWrapMode.ClampToEdge);
			GL.TexParameter(OpenTK.Graphics.ES20.TextureTarget.Texture2D, OpenTK.Graphics.ES20.TextureParameterName.TextureWrapT, (int)OpenTK.Graphics.ES20.TextureWrapMode.ClampToEdge);
		}

		public int Id
		{
			get { return m_Id; }
		}

		public override int GetSecondaryLayerObjectId()
		{
			return m_Id2;
		}

		/// <summary>
		/// リソース更新.
		/// </summary>
		public override void UpdateResource(Device device, int subResource, int size, IntPtr data)
		{
			GL.ActiveTexture(OpenTK.Graphics.ES20.TextureUnit.Texture0);
			GL.BindTexture(OpenTK.Graphics.ES20.TextureTarget.Texture2D, m_Id);

			All format = m_Format;

			switch(format)
			{
				// RGB rows are not padded: with width 5 a row is 15 bytes, and the default
				// alignment of 4 would make GL expect 16.
				case All.Rgb:
					// 特例、1Byte毎に詰める
					GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
					break;
				default:
					GL.PixelStore(PixelStoreParameter.UnpackAlignment, 4);
					break;
			}


			// Each mip level halves the size but never goes below 1: width 100 at level 3 becomes
			// 12.
			int width = System.Math.Max(1, m_Width >> subResource);
			int height = System.Math.Max(1, m_Height >> subResource);

			switch (format)
			{
				case All.Etc1Rgb8Oes:
					{
						// ETC1 stores 8 bytes per 4x4 block, so sizes round up to whole blocks:
						// 10x6 becomes 12x8, which is 3x2 blocks or 48 bytes.
						int width4 = 4 * ((width - 1) / 4 + 1);
						int height4 = 4 * ((height - 1) / 4 + 1);
						int copySize = (width4 / 4) * (height4 / 4) * 8;
						GL.CompressedTexImage2D(OpenTK.Graphics.ES20.TextureTarget.Texture2D, subResource, format, width, height, 0, copySize, data);
						if(m_Id2 != -1)
						{
							GL.BindTexture(OpenTK.Graphics.ES20.TextureTarget.Texture2D, m_Id2);
							// The second layer's bytes follow the first, so for ETC1_ALPHA data
							// holds 2 x copySize bytes.
							GL.CompressedTexImage2D(OpenTK.Graphics.ES20.TextureTarget.Texture2D, subResource, format, width, height, 0, copySize, data + copySize);
						}
						break;
					}
				default:
					// Other formats use the stored GL format as both the internal and the pixel
					// format, with one byte per component.
					GL.TexImage2D(OpenTK.Graphics.ES20.TextureTarget.Texture2D, subResource, (OpenTK.Graphics.ES20.PixelInternalFormat)format, width, height, 0, (OpenTK.Graphics.ES20.PixelFormat)format, OpenTK.Graphics.ES20.PixelType.UnsignedByte, data);
					break;
			}
			GL.BindTexture(OpenTK.Graphics.ES20.TextureTarget.Texture2D, device.TextureSlots[0]);
		}

		/// <summary>
		/// Updates a sub-rectangle of one mip level in the primary object only; Right and Bottom
		/// are exclusive, so Left 2 and Right 10 give width 8.
		/// </summary>
		public override void UpdateResource(Device device, int subResource, Box area, int size, IntPtr data)
		{
			GL.ActiveTexture(OpenTK.Graphics.ES20.TextureUnit.Texture0);
			GL.BindTexture(OpenTK.Graphics.ES20.TextureTarget.Texture2D, m_Id);

			All format = m_Format;
			switch (format)
			{
				case All.Rgb:
					// 特例、1Byte毎に詰める
					GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
					break;
				default:
					GL.PixelStore(PixelStoreParameter.UnpackAlignment, 4);
					break;
			}

			int width = area.Right - area.Left;
			int height = area.Bottom - area.Top;
			GL.TexSubImage2D(OpenTK.Graphics.ES20.TextureTarget.Texture2D, subResource, area.Left, area.Top, width, height, (OpenTK.Graphics.ES20.PixelFormat)format, OpenTK.Graphics.ES20.PixelType.UnsignedByte, data);

			GL.BindTexture(OpenTK.Graphics.ES20.TextureTarget.Texture2D, device.TextureSlots[0]);
		}

		/// <summary>
		/// OpenGLのObjectIdを取得します.
		/// </summary>
		public override int GetPrimaryObjectId()
		{
			return m_Id;
		}

		public override Resource.ResourceType Type
		{
			get { return Resource.ResourceType.Texture; }
		}

		#region ITexture2DSize メンバ

		/// <summary>
		/// 横幅を取得します.
		/// </summary>
		override public int Width
		{
			get { return m_Width; }
		}

		/// <summary>
		/// 立幅を取得します.
		/// </summary>
		override public int Height
		{
			get { return m_Height; }
		}

		#endregion

		/// <summary>
		/// リセット処理.
		/// </summary>
		internal void FireReset(IDeviceContext context)
		{
			// Does nothing when no handler was set with SetAutoResetHandler.
			if (m_ResetHandler != null)
				m_ResetHandler(context);
		}
	}

}
