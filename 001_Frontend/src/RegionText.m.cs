/*
 * Configures a text pipeline with one glyph texture in slot 0 and a WorldToClip matrix, and binds
 * it during the COLOR pass. The glyph texture arrives either by path, with the loader calling
 * TextureLoaded, or as a ready object through SetTexture. Clone rebuilds the material on the same
 * pattern.
 */
using SyraLin.Base;
using SyraLin.Display;
using SyraLin.Draw;
using SyraLin.Math;

/// <summary>
/// Material. Factory usually creates these for us.
/// </summary>
public class RegionText : IMaterial
    {
        private ITexture m_GlyphMap;
        private string m_GlyphMapPath;
        private IRegionText m_COLORPipeline;

        public RegionText(IDevice device)
        {
            m_COLORPipeline = (IRegionText)device.CreatePipelineConfiguration("RegionText");
        }

        /// <summary>
        /// Unlike the ground material, nothing is read from instance data here. WorldToClip comes
        /// only from the property or SetByHashId, so only ObjectToWorld changes per call.
        /// </summary>
        public bool Apply(uint renderPass, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position)
        {
            switch(renderPass)
            {
            case 2432862809: //COLOR
                {
                    m_COLORPipeline.ObjectToWorld = position.Matrix;
                    deviceContext.SetPipelineConfiguration(m_COLORPipeline);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Repeating the current path does nothing. Otherwise the path is recorded and the texture
        /// arrives through TextureLoaded with context 0.
        /// </summary>
        public void SetGlyphMap(ResourceManager resManager, string path)
        {
            if(path == m_GlyphMapPath) return;

            m_GlyphMapPath = path;

            resManager.LoadTexture(path, TextureLoaded, 0);
        }

            public Matrix WorldToClip
{
            set{
                m_COLORPipeline.WorldToClip = (Matrix)value;
}
}

        public void SetTexture(int slot, ITexture texture)
        {
            switch(slot)
            {
            case 0: //glyph
                m_GlyphMapPath = string.Empty;
                TextureLoaded(texture, 0);
                break;
            }
        }

        /// <summary>
        /// Only the WorldToClip tag is handled; the value must be a boxed Matrix.
        /// </summary>
        public void SetByHashId(uint tag, object value)
        {
            switch(tag)
            {
            case 2620251871: //WorldToClip
                WorldToClip = (Matrix)value;
                break;
            }
        }

        public int GetTextureSlotByHash(uint tag)
        {
            switch(tag)
            {
            case 1973445743: //GlyphMap
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Reloads the glyph map by path when one is recorded, otherwise shares the existing
        /// texture object.
        /// </summary>
        public IMaterial Clone(SyraLin.Draw.ResourceManager manager)
        {
            RegionText m = new RegionText(manager.Device);

            m.m_COLORPipeline.CopyFrom(m_COLORPipeline);

            if(!string.IsNullOrEmpty(m_GlyphMapPath))
            {
                m.SetGlyphMap(manager, m_GlyphMapPath);
            }
            else if(m_GlyphMap != null)
            {
                m.SetTexture(0, m_GlyphMap);
            }

            return m;
        }

        /// <summary>
        /// The texture is stored for Clone and handed to the pipeline's GlyphTexture; any context
        /// other than 0 is ignored.
        /// </summary>
        public void TextureLoaded(ITexture texture, object context)
        {
            switch((int)context)
            {
            case 0: //glyph
                m_GlyphMap = texture;
                m_COLORPipeline.GlyphTexture = texture;
                break;
            }
        }
    }

/// <summary>
/// Returns new RegionText materials under the same name used for the pipeline.
/// </summary>
public class RegionTextMaterialFactory : IMaterialFactory
{
    public IMaterial Create(IDevice device)
    {
        return new RegionText(device);
    }

    public string Name
    {
        get
        {
            return "RegionText";
        }
    }
}
