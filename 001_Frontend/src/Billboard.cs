/*
 * Wraps one billboard pipeline configuration as a material. The constructor asks the device for a
 * pipeline named "Billboard". The write-only properties and SetByHashId pass values straight into
 * that pipeline, and Apply binds it to the device context for the color pass. Textures reach the
 * pipeline only through TextureLoaded. This happens either as the callback of a path-based
 * ResourceManager load or directly from SetTexture(slot, texture), with the slot number 0 or 1
 * passed as context. Clone copies the pipeline parameters and then restores both textures.
 */
using System;
using Magma.NUI;
using SyraLin.Display;
using SyraLin.Draw;
using SyraLin.Math;

public class Billboard : IMaterial
{
    /// <summary>
    /// Last texture delivered to slot 0, kept so Clone can pass it on when no path is recorded.
    /// </summary>
    private ITexture m_Texture;
    /// <summary>
    /// Null before any request and string.Empty after a direct SetTexture(0, ...). Either value
    /// makes Clone fall back to m_Texture.
    /// </summary>
    private string m_TexturePath;

    /// <summary>
    /// Slot 1 counterparts of the two fields above, for the mask texture.
    /// </summary>
    private ITexture m_MaskTexture;
    private string m_MaskTexturePath; 

    // Pipeline
    private IBillboard m_COLORPipeline;

    public Billboard(IDevice device)
    {
        // Every property setter and Apply write into this one object, so the device must return an
        // IBillboard for this name or the cast throws.
        m_COLORPipeline = (IBillboard)device.CreatePipelineConfiguration("Billboard");
    }

    /// <summary>
    /// Binds the pipeline and returns true only for the render pass matched below. Any other pass
    /// leaves the context untouched and returns false.
    /// </summary>
    public bool Apply(System.UInt32 renderPass, IDeviceContext deviceContext, IInstanceData[] instanceData, SyraLin.Math.CoordinateSystem position)
    {
        switch (renderPass)
        {
            case 0x91028A59: // Color
                m_COLORPipeline.ObjectToWorld = position.Matrix;
                // Searches the instance data from the last entry backwards for this tag. When no
                // entry carries it, the identity matrix is used.
                m_COLORPipeline.WorldToClip = GetInstanceValue<Matrix>(instanceData, 0x9C2DDEDF, Matrix.Identity);
                deviceContext.SetPipelineConfiguration( m_COLORPipeline );
                return true;
        }
        return false;
    }

    public void SetTexture(ResourceManager resManager, string path)
    {
        // A repeated request for the same path starts no second load. The path is recorded before
        // loading, so an identical call is skipped even while the first load is pending.
        if (path == m_TexturePath)
        {
            return;
        }

        m_TexturePath = path;

        // The context 0 makes TextureLoaded store the result in the main slot whenever the manager
        // invokes the callback.
        resManager.LoadTexture( path, TextureLoaded, 0);
    }

    public void SetMaskTexture(ResourceManager resManager, string path)
    {
        if (path == m_MaskTexturePath)
        {
            return;
        }

        m_MaskTexturePath = path;

        resManager.LoadTexture( path, TextureLoaded, 1);
    }

    /// <summary>
    /// These setters keep no copy here. The values live only in the pipeline, which is why Clone
    /// relies on CopyFrom to carry them over.
    /// </summary>
    public Vector4 Scale { set { m_COLORPipeline.Scale = value; } }
    public Vector4 Color { set { m_COLORPipeline.Color = value; } }
    public float LodBias { set { m_COLORPipeline.LodBias = value; } }
    public Vector3 BillboardObjectXAxis { set { m_COLORPipeline.BillboardObjectXAxis = value; } }
    public Vector3 BillboardObjectYAxis { set { m_COLORPipeline.BillboardObjectYAxis = value; } }
    public Vector4 SoftBillboardParams { set { m_COLORPipeline.SoftBillboardParams = value; } }
    public Vector4 DistortionBillboardParams { set { m_COLORPipeline.DistortionBillboardParams = value; } }
    public Matrix AdditionalTransform { set { m_COLORPipeline.AdditionalTransform = value; } }
    public Vector4 Pivot { set {m_COLORPipeline.Pivot = value; } }

    public Vector4 ObjectToCamera { set { m_COLORPipeline.ObjectToCamera = value; } }
    public float OffsetToCamera { set { m_COLORPipeline.OffsetToCamera = value; } }
    public Vector4 TextureOffsetZoom { set { m_COLORPipeline.TextureOffsetZoom = value; } }

    public bool AlphaMask { set { m_COLORPipeline.AlphaMask = value; } }
    public int OrientationMode { set { m_COLORPipeline.OrientationMode = value; } }
    public int CameraOffsetMode { set { m_COLORPipeline.CameraOffsetMode = value; } }
    public float AlphaTestRef { set { m_COLORPipeline.AlphaTestRef = value; } }
    public int BlendMode { set { m_COLORPipeline.BlendMode = value; } }
    public float HighlightFactor { set { m_COLORPipeline.HighlightFactor = value; } }
    public bool DepthWrite { set { m_COLORPipeline.DepthWrite = value; } }

    public void SetTexture(int slot, ITexture texture)
    {
        switch (slot)
        {
            // Clearing the path makes Clone share this texture object instead of reloading. A
            // later path-based SetTexture with the old path will also load again instead of being
            // skipped. Slots other than 0 and 1 are ignored.
            case 0: m_TexturePath = string.Empty; TextureLoaded(texture, 0); break;
            case 1: m_MaskTexturePath = string.Empty; TextureLoaded(texture, 1); break;
        }
    }

    /// <summary>
    /// The value is unboxed with an explicit cast, so it must box exactly the listed type; a boxed
    /// double for a float tag throws InvalidCastException. Unknown tags are ignored.
    /// </summary>
    public void SetByHashId(uint tag, object value)
    {
        switch (tag)
        {
            case 0x2D870A80: Scale = (Vector4)value; break; // Scale
            case 0xA79767ED: Color = (Vector4)value; break; // Color
            case 0x4826B608: LodBias = (float)value; break; // LodBias
            case 0xF789ED72: BillboardObjectXAxis = (Vector3)value; break; // BillboardObjectXAxis
            case 0xCAE9C4C2: BillboardObjectYAxis = (Vector3)value; break; // BillboardObjectYAxis
            case 0xDBA1A273: SoftBillboardParams = (Vector4)value; break; // SoftBillboardParams
            case 0xDF3FA05D: DistortionBillboardParams = (Vector4)value; break; // DistortionBillboardParams
            case 0x47D68CAC: AdditionalTransform = (Matrix)value; break; // AdditionalTransform
            case 0x5D6E56F0: Pivot = (Vector4)value; break; // Pivot
            case 0xFDA04DCC: ObjectToCamera = (Vector4)value; break; // ObjectToCamera
            case 0x734E1414: OffsetToCamera = (float)value; break; // OffsetToCamera
            case 0x2E2DACA0: TextureOffsetZoom = (Vector4)value; break; // TextureOffsetZoom
            case 0xFA2006ED: AlphaMask = (bool)value; break; // AlphaMask
            case 0x3206DF0C: OrientationMode = (int)value; break; // OrientationMode
            case 0xA8037F1C: CameraOffsetMode = (int)value; break; // CameraOffsetMode
            case 0x818160C6: AlphaTestRef = (float)value; break; // AlphaTestRef
            case 0x005761B7: BlendMode = (int)value; break; // BlendMode
            case 0xA2B5C20F: HighlightFactor = (float)value; break; // HighlightFactor
            case 0x4877419E: DepthWrite = (bool)value; break; // DepthWrite
        }
    }

    /// <summary>
    /// The returned 0 and 1 match the slot numbers used by SetTexture(int, ITexture) and
    /// TextureLoaded. Any other tag gives -1.
    /// </summary>
    public int GetTextureSlotByHash(uint tag)
    {
        switch (tag)
        {
            case 0x4DDB34EE: return 0; // Texture
            case 0xDC662227: return 1; // MaskTexture
        }
        return -1;
    }

    public IMaterial Clone(ResourceManager manager)
    {
        var copy = new Billboard(manager.Device);

        copy.m_COLORPipeline.CopyFrom(m_COLORPipeline);

        // A recorded path is reloaded through the manager, so the clone gets its own callback.
        // Only when no path is recorded is the loaded texture object shared. If neither exists,
        // the clone gets no texture in that slot.
        if (!string.IsNullOrEmpty(m_TexturePath))
        {
            copy.SetTexture(manager, m_TexturePath);
        }
        else if (m_Texture != null)
        {
            copy.SetTexture(0, m_Texture);
        }
        if (!string.IsNullOrEmpty(m_MaskTexturePath))
        {
            copy.SetMaskTexture(manager, m_MaskTexturePath);
        }
        else if (m_MaskTexture != null)
        {
            copy.SetTexture(1, m_MaskTexture);
        }

        return copy;
    }

    /// <summary>
    /// Context must be a boxed int, and values other than 0 and 1 are ignored. The field and the
    /// pipeline are both updated so that Clone and rendering see the same texture.
    /// </summary>
    public void TextureLoaded(ITexture texture, object context)
    {
        switch ((int)context)
        {
            case 0 : m_Texture = texture; m_COLORPipeline.Texture = texture; break;
            case 1 : m_MaskTexture = texture; m_COLORPipeline.MaskTexture = texture; break;
        }
    }

    /// <summary>
    /// Later entries win because the walk runs from the end. With 5 entries and maxScan 2, i is 3
    /// and n visits 4 and then 3. Null entries are skipped, and an empty array or no match returns
    /// defaultValue.
    /// </summary>
    private T GetInstanceValue<T>(IInstanceData[] instanceData, uint tag, T defaultValue, int maxScan = int.MaxValue)
    {
        for (int i = Math.Max(0, instanceData.Length - maxScan), n = instanceData.Length - 1; n >= i; --n)
        {
            IInstanceData data = instanceData[n];

            if (data != null)
            {
                int slot = data.GetSlotByTag(tag);
                
                if (slot != -1)
                {
                    return (T)data.GetValue(slot);
                }
            }
        }
        return defaultValue;
    }
}
