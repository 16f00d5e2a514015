/*
 * Pairs a colour texture with an alpha texture, either of which may be null, and keeps their pixel
 * size and a validity flag. The constructor and SetSize mark the texture valid, and Purge purges
 * whichever textures are present and marks it invalid. The internal setters swap textures without
 * changing the flag, so only SetSize makes a purged texture valid again.
 */
using SyraLin.Display;
namespace SyraLin.UI
{
	class UITexture
	{
		protected ITexture m_Texture;
		protected ITexture m_AlphaTexture;
		protected int m_Width;
		protected int m_Height;
		protected bool m_Valid;

		public UITexture( ITexture texture, ITexture alphaTexture, int width, int height)
		{
			m_Texture		= texture;
			m_AlphaTexture	= alphaTexture;
			m_Width			= width;
			m_Height		= height;
			m_Valid			= true;
		}

		public ITexture Texture
		{
			get{ return m_Texture;}
		}

		public ITexture AlphaTexture
		{
			get{ return m_AlphaTexture;}
		}

		public int Width
		{
			get{return m_Width;}
		}

		public int Height
		{
			get{return m_Height;}
		}

		public bool Valid
		{
			get{return m_Valid;}
		}

		public void Purge()
		{
			if( Texture != null )
			{
				Texture.Purge();
			}
			if( AlphaTexture != null )
			{
				AlphaTexture.Purge();
			}
			m_Valid = false;
		}

		internal void SetTexture(ITexture value)
		{
			m_Texture = value;
		}

		internal void SetAlphaTexture(ITexture value)
		{
			m_AlphaTexture = value;
		}

		internal void SetSize(int w, int h)
		{
			m_Width		= w;
			m_Height	= h;
			m_Valid		= true;
		}
	}
}
