/*
 * Translates a sampler description into GL filter and wrap values once, at construction, and
 * applies them to the texture bound to the 2D target whenever SetToTexture is called. Callers bind
 * the texture first and restore their own binding afterwards.
 */
using OpenTK.Graphics.ES20;

namespace SyraLin.Display.OpenGLES2
{
	internal class Sampler : ISampler
	{
		private int m_TextureMinFilter;
		private int m_TextureMagFilter;
		private int m_TextureWrapS;
		private int m_TextureWrapT;


		public Sampler(SamplerDescription desc)
		{
			// Anisotropic is treated as linear filtering with linear mip blending; a filter value
			// not listed here leaves both filter fields at 0.
			switch (desc.Filter)
			{
				case Filter.MinMagMipPoint:
					m_TextureMinFilter = (int)TextureMinFilter.NearestMipmapNearest;
					m_TextureMagFilter = (int)TextureMagFilter.Nearest;
					break;
				case Filter.MinMagPointMipLinear:
					m_TextureMinFilter = (int)TextureMinFilter.NearestMipmapLinear;
					m_TextureMagFilter = (int)TextureMagFilter.Nearest;
					break;
				case Filter.MinPointMagLinearMipPoint:
					m_TextureMinFilter = (int)TextureMinFilter.NearestMipmapNearest;
					m_TextureMagFilter = (int)TextureMagFilter.Linear;
					break;
				case Filter.MinPointMagMipLinear:
					m_TextureMinFilter = (int)TextureMinFilter.NearestMipmapLinear;
					m_TextureMagFilter = (int)TextureMagFilter.Linear;
					break;
				case Filter.MinLinearMagMipPoint:
					m_TextureMinFilter = (int)TextureMinFilter.LinearMipmapNearest;
					m_TextureMagFilter = (int)TextureMagFilter.Nearest;
					break;
				case Filter.MinLinearMagPointMipLinear:
					m_TextureMinFilter = (int)TextureMinFilter.LinearMipmapLinear;
					m_TextureMagFilter = (int)TextureMagFilter.Nearest;
					break;
				case Filter.MinMagLinearMipPoint:
					m_TextureMinFilter = (int)TextureMinFilter.LinearMipmapNearest;
					m_TextureMagFilter = (int)TextureMagFilter.Linear;
					break;
				case Filter.MinMagMipLinear:
					m_TextureMinFilter = (int)TextureMinFilter.LinearMipmapLinear;
					m_TextureMagFilter = (int)TextureMagFilter.Linear;
					break;
				case Filter.Anisotropic:
					m_TextureMinFilter = (int)TextureMinFilter.LinearMipmapLinear;
					m_TextureMagFilter = (int)TextureMagFilter.Linear;
					break;
			}

			// The U and V address modes map to GL's S and T wrap axes through Device's conversion.
			m_TextureWrapS = Device.ConvertAddressMode(desc.AddressU);
			m_TextureWrapT = Device.ConvertAddressMode(desc.AddressV);
		}

		public void SetToTexture(bool hasMipMaps)
		{
			// Without mip levels, a mipmap min filter would leave the texture incomplete in OpenGL
			// ES, so the mip part is dropped: LinearMipmapNearest becomes Linear and
			// NearestMipmapLinear becomes Nearest.
			if (hasMipMaps)
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, m_TextureMinFilter);
			else
			{
				// Any other stored min filter sets nothing here and keeps the texture's previous
				// min filter.
				switch((TextureMinFilter)m_TextureMinFilter)
				{
					case TextureMinFilter.NearestMipmapNearest:
					case TextureMinFilter.NearestMipmapLinear:
						GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
						break;
					case TextureMinFilter.LinearMipmapNearest:
					case TextureMinFilter.LinearMipmapLinear:
						GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
						break;
				}
			}
			// Magnification and wrapping do not depend on mip levels, so they are set the same way
			// in both cases.
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, m_TextureMagFilter);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, m_TextureWrapS);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, m_TextureWrapT);
		}
	}
}
