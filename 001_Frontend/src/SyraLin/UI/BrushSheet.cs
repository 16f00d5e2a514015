/*
 * Loads a brush sheet, a binary block that lists texture files and, for each texture, named
 * rectangles. Load starts one asynchronous image load per texture. When the last load finishes,
 * LoadBrushes reads the rectangles from the same reader and registers each one in the image cache
 * as a named sub-image. It then disposes the reader and the data block.
 */
using System;
using System.IO;
using SyraLin.Storage;

namespace SyraLin.UI
{
	internal class BrushSheet
	{
		public BrushSheet(ImageCache imageCache, IMemoryBlock data)
		{
			m_ImageCache = imageCache;
			m_Data = data;
		}

        public void Load(string rootPath, string textureformat, Action<bool> complete, string _sDrive = "DATA:")
		{
            m_Drive = _sDrive;
			BinaryReader reader  = new BinaryReader(m_Data.GetStream());
			
			// The first two header ints are read and discarded.
			reader.ReadInt32();
			reader.ReadInt32();

			int textureCount = reader.ReadInt32();
			
			UITexture[] textures = new UITexture[textureCount];

			// Counts the loads still outstanding. Only the callback whose Interlocked decrement
			// reaches zero runs the brush pass. With zero textures no load starts, so complete is
			// not called from here.
			int loadCount = textureCount;
			
			for(int i = 0; i < textureCount; i++)
			{
				string fileName = reader.ReadString();
				
				int slot = i;
				
				m_ImageCache.Load(Path.Combine(rootPath, fileName+textureformat), 
				    (tex, x, y, w, h) => 
				    {
				        // textures is set to null after the final pass, so any callback arriving
				        // later returns without doing anything.
				        if(textures == null)
				            return;
				        
				        textures[slot] = tex;
				        
				        if(System.Threading.Interlocked.Decrement(ref loadCount) == 0)
				        {	
				        	LoadBrushes(reader, textures, textureformat, complete);
				        	reader.Dispose();
				        	m_Data.Dispose();
				        	reader = null;
				        	m_Data = null;
				        	textures = null;
				        }
				    });
			}
		}
		
		private void LoadBrushes(BinaryReader reader, UITexture[] textures, string format, Action<bool> complete)
		{
			for(int t = 0; t < textures.Length; t++)
			{
				int brushCount = reader.ReadInt32();
				float textureWidth = textures[t].Width;
				float textureHeight = textures[t].Height;

				for(int b = 0; b < brushCount; b++)
				{
					string name = reader.ReadString();
					var x = reader.ReadInt16();
					var y = reader.ReadInt16();
					var w = reader.ReadInt16();
					var h = reader.ReadInt16();
					
					// Rectangles are stored normalised to the texture size: x=64 on a 256-wide
					// texture gives 0.25. Each entry is keyed as drive + name + format.
					m_ImageCache.Add(m_Drive+name+format, 
						textures[t], 
						x / textureWidth,
						y / textureHeight,
						w / textureWidth,
						h / textureHeight);
				}
			}
			
			complete(true);
        }
		
		private string m_Drive;

        private ImageCache m_ImageCache;
		private IMemoryBlock m_Data;
	}
}
