/*
 * Sets up a region map's ground pipeline and binds it during the COLOR pass. The pipeline comes
 * from the device and is fed nine textures plus a set of scalar and vector parameters. Textures
 * can arrive by path through the ResourceManager, whose callback is TextureLoaded with the slot
 * number as context. They can also arrive as ready objects through SetTexture or the ITexture
 * overloads, and every route ends in TextureLoaded, which keeps field and pipeline in step.
 * Parameters go through write-only properties or by tag via SetByHashId, and Clone rebuilds an
 * equivalent material.
 */
using System;
using SyraLin.Base;
using SyraLin.Display;
using SyraLin.Draw;
using SyraLin.Math;

/// <summary>
/// Material. Factory usually creates these for us.
/// </summary>
public class RegionNewGround : IMaterial
    {
        /// <summary>
        /// Each map is held twice: the texture as last delivered to TextureLoaded, and the path it
        /// was requested by. A null or empty path marks a texture that came in as an object, and
        /// Clone uses that to choose between reloading and sharing.
        /// </summary>
        private ITexture m_DiffuseMap;
        private string m_DiffuseMapPath;
        private ITexture m_OwnerMap;
        private string m_OwnerMapPath;
        private ITexture m_BorderMap;
        private string m_BorderMapPath;
        private ITexture m_BorderHistoryMap;
        private string m_BorderHistoryMapPath;
        private ITexture m_CloudMap;
        private string m_CloudMapPath;
        private ITexture m_FOWMaskMap;
        private string m_FOWMaskMapPath;
        private ITexture m_RoadsMap;
        private string m_RoadsMapPath;
        private ITexture m_WaterMap;
        private string m_WaterMapPath;
        private ITexture m_WaterColorMap;
        private string m_WaterColorMapPath;
        /// <summary>
        /// The one pipeline object of this material; every property setter and TextureLoaded writes
        /// into it, and Apply hands it to the device context.
        /// </summary>
        private IRegionNewGround m_COLORPipeline;

        public RegionNewGround(IDevice device)
        {
            // The cast throws InvalidCastException if the device returns a configuration that does
            // not implement IRegionNewGround.
            m_COLORPipeline = (IRegionNewGround)device.CreatePipelineConfiguration("RegionNewGround");
        }

        /// <summary>
        /// Only the pass tagged COLOR fills in per-draw values, binds the pipeline and returns
        /// true; any other pass leaves the context alone and returns false.
        /// </summary>
        public bool Apply(uint renderPass, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position)
        {
            switch(renderPass)
            {
            case 2432862809: //COLOR
                {
                    // The object transform comes from the position argument, while the camera,
                    // lighting and fog values below are looked up in the instance data.
                    m_COLORPipeline.ObjectToWorld = position.Matrix;

                    // Each lookup scans the whole array from its last entry backwards, so a later
                    // entry carrying a tag overrides an earlier one. When no entry carries the tag
                    // the default is used: Identity for the matrix and zero for the vectors, so an
                    // array without light entries leaves both light colours at zero.
                    m_COLORPipeline.WorldToClip = GetInstanceValue(instanceData, 2620251871, Matrix.Identity, Int32.MaxValue); //WorldToClip
                    m_COLORPipeline.AmbientLightColor = GetInstanceValue(instanceData, 2420393779, Vector3.Zero, Int32.MaxValue); //AmbientLightColor
                    m_COLORPipeline.DiffuseLightColor = GetInstanceValue(instanceData, 637233006, Vector3.Zero, Int32.MaxValue); //DiffuseLightColor
                    m_COLORPipeline.DiffuseLightDirection = GetInstanceValue(instanceData, 2309590114, Vector3.Zero, Int32.MaxValue); //DiffuseLightDirection
                    m_COLORPipeline.CameraPosition = GetInstanceValue(instanceData, 3416548898, Vector3.Zero, Int32.MaxValue); //CameraPosition
                    m_COLORPipeline.FogParameter = GetInstanceValue(instanceData, 452177557, Vector2.Zero, Int32.MaxValue); //FogParameter
                    m_COLORPipeline.FogColor = GetInstanceValue(instanceData, 2204796701, Vector3.Zero, Int32.MaxValue); //FogColor
                    deviceContext.SetPipelineConfiguration(m_COLORPipeline);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A repeat of the current path returns at once with no new load. Otherwise the path is
        /// recorded first, and the material keeps its previous diffuse texture until the loader
        /// calls TextureLoaded with context 0.
        /// </summary>
        public void SetDiffuseMap(ResourceManager resManager, string path)
        {
            if(path == m_DiffuseMapPath) return;

            m_DiffuseMapPath = path;

            resManager.LoadTexture(path, TextureLoaded, 0);
        }

        /// <summary>
        /// Same pattern as SetDiffuseMap. The context value 1 is what routes the loaded texture to
        /// the owner slot, so these numbers must match the cases in TextureLoaded and SetTexture.
        /// </summary>
        public void SetOwnerMap(ResourceManager resManager, string path)
        {
            if(path == m_OwnerMapPath) return;

            m_OwnerMapPath = path;

            resManager.LoadTexture(path, TextureLoaded, 1);
        }

        public void SetBorderMap(ResourceManager resManager, string path)
        {
            if(path == m_BorderMapPath) return;

            m_BorderMapPath = path;

            resManager.LoadTexture(path, TextureLoaded, 2);
        }

        /// <summary>
        /// Slot 3, with the same early return on an unchanged path.
        /// </summary>
        public void SetBorderHistoryMap(ResourceManager resManager, string path)
        {
            if(path == m_BorderHistoryMapPath) return;

            m_BorderHistoryMapPath = path;

            resManager.LoadTexture(path, TextureLoaded, 3);
        }

        public void SetCloudMap(ResourceManager resManager, string path)
        {
            if(path == m_CloudMapPath) return;

            m_CloudMapPath = path;

            resManager.LoadTexture(path, TextureLoaded, 4);
        }

        /// <summary>
        /// Slot 5 by path; the overload below takes a ready texture for the same slot.
        /// </summary>
        public void SetFOWMaskMap(ResourceManager resManager, string path)
        {
            if(path == m_FOWMaskMapPath) return;

            m_FOWMaskMapPath = path;

            resManager.LoadTexture(path, TextureLoaded, 5);
        }

        /// <summary>
        /// Clearing the path means a later SetFOWMaskMap with any non-null path starts a load, and
        /// Clone shares this texture object instead of reloading.
        /// </summary>
        public void SetFOWMaskMap(ITexture texture)
        {
            m_FOWMaskMapPath = null;

            TextureLoaded(texture, 5);
        }

        public void SetRoadsMap(ResourceManager resManager, string path)
        {
            if(path == m_RoadsMapPath) return;

            m_RoadsMapPath = path;

            resManager.LoadTexture(path, TextureLoaded, 6);
        }

        /// <summary>
        /// Same as the FOW mask overload, for slot 6.
        /// </summary>
        public void SetRoadsMap(ITexture texture)
        {
            m_RoadsMapPath = null;

            TextureLoaded(texture, 6);
        }

        public void SetWaterMap(ResourceManager resManager, string path)
        {
            if(path == m_WaterMapPath) return;

            m_WaterMapPath = path;

            resManager.LoadTexture(path, TextureLoaded, 7);
        }

        /// <summary>
        /// Same as the FOW mask overload, for slot 7.
        /// </summary>
        public void SetWaterMap(ITexture texture)
        {
            m_WaterMapPath = null;

            TextureLoaded(texture, 7);
        }

        public void SetWaterColorMap(ResourceManager resManager, string path)
        {
            if(path == m_WaterColorMapPath) return;

            m_WaterColorMapPath = path;

            resManager.LoadTexture(path, TextureLoaded, 8);
        }

        /// <summary>
        /// Same as the FOW mask overload, for slot 8.
        /// </summary>
        public void SetWaterColorMap(ITexture texture)
        {
            m_WaterColorMapPath = null;

            TextureLoaded(texture, 8);
        }

            /// <summary>
            /// These write-only properties forward values straight to the pipeline, and the
            /// material keeps no copy of its own. Clone carries these values over only through the
            /// pipeline's CopyFrom.
            /// </summary>
            public Vector4 OwnerSamplePositions
{
            set{
                m_COLORPipeline.OwnerSamplePositions = (Vector4)value;
}
}

            public float OwnerSampleOffset
{
            set{
                m_COLORPipeline.OwnerSampleOffset = (float)value;
}
}

            public float BorderBlendFactor
{
            set{
                m_COLORPipeline.BorderBlendFactor = (float)value;
}
}

            public bool ShowBorders
{
            set{
                m_COLORPipeline.ShowBorders = (bool)value;
}
}

            public float MinOwnerTint
{
            set{
                m_COLORPipeline.MinOwnerTint = (float)value;
}
}

            public Vector4 GroundTextureScaleAndOffset
{
            set{
                m_COLORPipeline.GroundTextureScaleAndOffset = (Vector4)value;
}
}

            public Vector4 CloudTextureScaleAndOffset
{
            set{
                m_COLORPipeline.CloudTextureScaleAndOffset = (Vector4)value;
}
}

            public Vector4 WaterTextureScaleAndOffset1
{
            set{
                m_COLORPipeline.WaterTextureScaleAndOffset1 = (Vector4)value;
}
}

            public Vector4 WaterTextureScaleAndOffset2
{
            set{
                m_COLORPipeline.WaterTextureScaleAndOffset2 = (Vector4)value;
}
}

            public Vector2 FOWParameter
{
            set{
                m_COLORPipeline.FOWParameter = (Vector2)value;
}
}

            public float StepHeight
{
            set{
                m_COLORPipeline.StepHeight = (float)value;
}
}

            /// <summary>
            /// Takes an array rather than a single value; when set through SetByHashId the boxed
            /// value must be a float[].
            /// </summary>
            public float[] BorderType
{
            set{
                m_COLORPipeline.BorderType = (float[])value;
}
}

            public Vector4 WaterParameter1
{
            set{
                m_COLORPipeline.WaterParameter1 = (Vector4)value;
}
}

            public Vector4 WaterParameter2
{
            set{
                m_COLORPipeline.WaterParameter2 = (Vector4)value;
}
}

            public bool DisableRoads
{
            set{
                m_COLORPipeline.DisableRoads = (bool)value;
}
}

        /// <summary>
        /// Installs an already created texture by slot number and clears that slot's path, so Clone
        /// treats the slot as object-backed. Slot numbers outside 0 to 8 are ignored.
        /// </summary>
        public void SetTexture(int slot, ITexture texture)
        {
            switch(slot)
            {
            case 0: //diffuse
                m_DiffuseMapPath = string.Empty;
                TextureLoaded(texture, 0);
                break;
            case 1: //owner
                m_OwnerMapPath = string.Empty;
                TextureLoaded(texture, 1);
                break;
            case 2: //border
                m_BorderMapPath = string.Empty;
                TextureLoaded(texture, 2);
                break;
            case 3: //borderHistory
                m_BorderHistoryMapPath = string.Empty;
                TextureLoaded(texture, 3);
                break;
            case 4: //cloud
                m_CloudMapPath = string.Empty;
                TextureLoaded(texture, 4);
                break;
            case 5: //FOWMask
                m_FOWMaskMapPath = string.Empty;
                TextureLoaded(texture, 5);
                break;
            case 6: //roads
                m_RoadsMapPath = string.Empty;
                TextureLoaded(texture, 6);
                break;
            case 7: //water
                m_WaterMapPath = string.Empty;
                TextureLoaded(texture, 7);
                break;
            case 8: //waterColor
                m_WaterColorMapPath = string.Empty;
                TextureLoaded(texture, 8);
                break;
            }
        }

        /// <summary>
        /// Each tag maps to the property named in its comment. The value must be a boxed instance
        /// of exactly that property's type, because an unboxing cast such as (float)value throws
        /// InvalidCastException on a boxed double or int. Unknown tags are ignored.
        /// </summary>
        public void SetByHashId(uint tag, object value)
        {
            switch(tag)
            {
            case 1777202588: //OwnerSamplePositions
                OwnerSamplePositions = (Vector4)value;
                break;
            case 2995039247: //OwnerSampleOffset
                OwnerSampleOffset = (float)value;
                break;
            case 2784879051: //BorderBlendFactor
                BorderBlendFactor = (float)value;
                break;
            case 3940393132: //ShowBorders
                ShowBorders = (bool)value;
                break;
            case 969751032: //MinOwnerTint
                MinOwnerTint = (float)value;
                break;
            case 3307511637: //GroundTextureScaleAndOffset
                GroundTextureScaleAndOffset = (Vector4)value;
                break;
            case 4106229393: //CloudTextureScaleAndOffset
                CloudTextureScaleAndOffset = (Vector4)value;
                break;
            case 1905776663: //WaterTextureScaleAndOffset1
                WaterTextureScaleAndOffset1 = (Vector4)value;
                break;
            case 3902704045: //WaterTextureScaleAndOffset2
                WaterTextureScaleAndOffset2 = (Vector4)value;
                break;
            case 4103906170: //FOWParameter
                FOWParameter = (Vector2)value;
                break;
            case 732362890: //StepHeight
                StepHeight = (float)value;
                break;
            case 3171943880: //BorderType
                BorderType = (float[])value;
                break;
            case 2382193484: //WaterParameter1
                WaterParameter1 = (Vector4)value;
                break;
            case 351548150: //WaterParameter2
                WaterParameter2 = (Vector4)value;
                break;
            case 330302035: //DisableRoads
                DisableRoads = (bool)value;
                break;
            }
        }

        /// <summary>
        /// Translates a texture tag into the slot number used by SetTexture and TextureLoaded. Each
        /// of the nine slots 0 to 8 appears exactly once, and any other tag yields -1.
        /// </summary>
        public int GetTextureSlotByHash(uint tag)
        {
            switch(tag)
            {
            case 2381193367:
                return 6;
            case 4283756327:
                return 3;
            case 863085589:
                return 2;
            case 1256925892:
                return 1;
            case 1140230227:
                return 7;
            case 2790505435:
                return 4;
            case 1144379707:
                return 8;
            case 3462807178:
                return 5;
            case 3342671013:
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Builds a new material on the manager's device and starts its pipeline from this one
        /// through CopyFrom before any texture is assigned. Each slot with a recorded path is
        /// requested again through the manager. A slot without a path but holding a texture passes
        /// that same object to SetTexture, and a slot with neither stays unset in the copy.
        /// </summary>
        public IMaterial Clone(SyraLin.Draw.ResourceManager manager)
        {
            RegionNewGround m = new RegionNewGround(manager.Device);

            m.m_COLORPipeline.CopyFrom(m_COLORPipeline);

            // For example, a diffuse map installed by SetTexture has an empty path and a non-null
            // texture, so the else branch reuses it.
            if(!string.IsNullOrEmpty(m_DiffuseMapPath))
            {
                m.SetDiffuseMap(manager, m_DiffuseMapPath);
            }
            else if(m_DiffuseMap != null)
            {
                m.SetTexture(0, m_DiffuseMap);
            }
            if(!string.IsNullOrEmpty(m_OwnerMapPath))
            {
                m.SetOwnerMap(manager, m_OwnerMapPath);
            }
            else if(m_OwnerMap != null)
            {
                m.SetTexture(1, m_OwnerMap);
            }
            if(!string.IsNullOrEmpty(m_BorderMapPath))
            {
                m.SetBorderMap(manager, m_BorderMapPath);
            }
            else if(m_BorderMap != null)
            {
                m.SetTexture(2, m_BorderMap);
            }
            if(!string.IsNullOrEmpty(m_BorderHistoryMapPath))
            {
                m.SetBorderHistoryMap(manager, m_BorderHistoryMapPath);
            }
            else if(m_BorderHistoryMap != null)
            {
                m.SetTexture(3, m_BorderHistoryMap);
            }
            if(!string.IsNullOrEmpty(m_CloudMapPath))
            {
                m.SetCloudMap(manager, m_CloudMapPath);
            }
            else if(m_CloudMap != null)
            {
                m.SetTexture(4, m_CloudMap);
            }
            if(!string.IsNullOrEmpty(m_FOWMaskMapPath))
            {
                m.SetFOWMaskMap(manager, m_FOWMaskMapPath);
            }
            else if(m_FOWMaskMap != null)
            {
                m.SetTexture(5, m_FOWMaskMap);
            }
            if(!string.IsNullOrEmpty(m_RoadsMapPath))
            {
                m.SetRoadsMap(manager, m_RoadsMapPath);
            }
            else if(m_RoadsMap != null)
            {
                m.SetTexture(6, m_RoadsMap);
            }
            if(!string.IsNullOrEmpty(m_WaterMapPath))
            {
                m.SetWaterMap(manager, m_WaterMapPath);
            }
            else if(m_WaterMap != null)
            {
                m.SetTexture(7, m_WaterMap);
            }
            if(!string.IsNullOrEmpty(m_WaterColorMapPath))
            {
                m.SetWaterColorMap(manager, m_WaterColorMapPath);
            }
            else if(m_WaterColorMap != null)
            {
                m.SetTexture(8, m_WaterColorMap);
            }

            return m;
        }

        /// <summary>
        /// The common sink for every texture route: the loader callback from the path setters,
        /// SetTexture and the ITexture overloads. The context must be a boxed int; values outside 0
        /// to 8 are ignored, and a non-int context throws on the cast.
        /// </summary>
        public void TextureLoaded(ITexture texture, object context)
        {
            switch((int)context)
            {
            case 0: //diffuse
                m_DiffuseMap = texture;
                m_COLORPipeline.DiffuseMap = texture;
                break;
            case 1: //owner
                m_OwnerMap = texture;
                m_COLORPipeline.OwnerMap = texture;
                break;
            case 2: //border
                m_BorderMap = texture;
                m_COLORPipeline.BorderMap = texture;
                break;
            case 3: //borderHistory
                m_BorderHistoryMap = texture;
                m_COLORPipeline.BorderHistoryMap = texture;
                break;
            case 4: //cloud
                m_CloudMap = texture;
                m_COLORPipeline.CloudMap = texture;
                break;
            case 5: //FOWMask
                m_FOWMaskMap = texture;
                m_COLORPipeline.FOWMaskMap = texture;
                break;
            case 6: //roads
                m_RoadsMap = texture;
                m_COLORPipeline.RoadsMap = texture;
                break;
            case 7: //water
                m_WaterMap = texture;
                m_COLORPipeline.WaterMap = texture;
                break;
            case 8: //waterColor
                m_WaterColorMap = texture;
                m_COLORPipeline.WaterColorMap = texture;
                break;
            }
        }

    /// <summary>
    /// Returns the first value found scanning backwards whose tag resolves to a slot. maxScan
    /// limits how many trailing entries are checked: with 5 entries and maxScan 2, s is 3 and only
    /// indices 4 and 3 are examined. With Int32.MaxValue, 5 minus MaxValue is negative, so s clamps
    /// to 0 and every entry is checked.
    /// </summary>
    T GetInstanceValue<T>(IInstanceData[] instanceData, uint tag, T defaultValue, int maxScan = int.MaxValue)
    {
        for(int s=Math.Max(0, instanceData.Length - maxScan), i=instanceData.Length-1; i >= s; i--)
        {
            IInstanceData ins = instanceData[i];
            // Null entries in the array are skipped rather than ending the search.
            if(ins != null)
            {
                int slot = ins.GetSlotByTag(tag);
                // The stored value must unbox to exactly T, or the cast throws.
                if(slot != -1)return (T)ins.GetValue(slot);
            }
        }

        return defaultValue;
    }
    }

/// <summary>
/// Returns new RegionNewGround materials; Name matches the string the constructor passes to
/// CreatePipelineConfiguration.
/// </summary>
public class RegionNewGroundMaterialFactory : IMaterialFactory
{
    public IMaterial Create(IDevice device)
    {
        return new RegionNewGround(device);
    }

    public string Name
    {
        get
        {
            return "RegionNewGround";
        }
    }
}
