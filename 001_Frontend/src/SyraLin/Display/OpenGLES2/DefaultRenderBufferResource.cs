/*
 * Stands in as a texture for the default render buffer by holding only a width and height, which
 * SetSize can change after construction. Assigning a sampler, calling Dispose and setting an
 * auto-reset handler all throw, and Purge does nothing.
 */
using System;

namespace SyraLin.Display.OpenGLES2
{
	internal class DefaultRenderBufferResource : Resource, ITexture
	{
		protected int m_Height;
		protected int m_Width;

		public DefaultRenderBufferResource(int width, int height)
		{
			m_Width = width;
			m_Height = height;
		}

		/// <summary>
		/// Updates the reported size in place, so holders of this object see the new Width and
		/// Height without replacing it.
		/// </summary>
		public void SetSize(int width, int height)
		{
			m_Width = width;
			m_Height = height;
		}

		#region IResource メンバ

		public override Resource.ResourceType Type
		{
			get { return Resource.ResourceType.DefaultRenderBuffer; }
		}

		#endregion

		#region ITexture メンバ

		public ISampler Sampler
		{
			set { throw new NotImplementedException(); }
		}


		public void Dispose()
		{
			throw new InvalidOperationException();
		}

		#endregion

		#region ITexture2DSize メンバ

		public override int Width
		{
			get { return m_Width; }
		}

		public override int Height
		{
			get { return m_Height; }
		}

		#endregion

		#region ITexture2D メンバ

		public void Purge()
		{
		}

		public void SetAutoResetHandler(AfterReset handler)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
