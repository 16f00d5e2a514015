/*
 * Material that, for one render pass, gathers per-draw values from a stack of instance data sets,
 * writes them into its "WOTDefault" pipeline configuration and hands that to the device context.
 * Three textures are tracked both as loaded objects and as source paths. Path setters start an
 * async load whose callback stores the texture, while SetTexture stores a texture directly and
 * clears the path. Hash-tag lookups map external tags onto the write-only properties and the
 * texture slots. Clone copies the pipeline state, then reloads or reassigns the textures.
 */
using System;
using SyraLin.Draw;
using SyraLin.Display;
using SyraLin.Math;

/// <summary>
/// Material used for standard 3D geometry representation.
/// </summary>
public class WOTDefault : IMaterial 
{
    //--Inner Members------------------------------------

    private ITexture    m_DiffuseMap;
    /// <summary>
    /// Path of the last load requested for slot 0. It is null before any request and empty after a
    /// direct SetTexture, which Clone reads as "reuse the object".
    /// </summary>
    private string      m_DiffuseMapPath;

    private ITexture    m_NormalMap;
    private string      m_NormalMapPath;

    private ITexture    m_ParameterMap;
    private string      m_ParameterMapPath;

    // pipeline key
    private IWOTDefault m_COLORPipeline;

    // Methods --------------------------------
    #region Methods

    public WOTDefault(IDevice device)
    {
        // The cast throws if the configuration registered under that name does not implement
        // IWOTDefault.
        m_COLORPipeline = (IWOTDefault)device.CreatePipelineConfiguration("WOTDefault");
    }

    // render properties
    public bool Apply(uint renderPass, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position)
    {
        switch (renderPass)
        {
            // Only this pass tag is handled; any other pass returns false and leaves the pipeline
            // and context untouched. Every per-draw field is reassigned on each call, so a value
            // missing from this draw's data falls back to its default instead of keeping the
            // previous draw's value.
            case 2432862809u :

                // get all parameters

                m_COLORPipeline.Alpha                           = GetInstanceValue<float>(instanceData, 287381102u, 0.0f);
                m_COLORPipeline.AmbientLightGridMap             = GetInstanceValue<ITexture>(instanceData, 2231982306u, null);

                // transformation matrices
                m_COLORPipeline.ObjectToWorld                   = position.Matrix;
                m_COLORPipeline.WorldToClip                     = GetInstanceValue<SyraLin.Math.Matrix>(instanceData, 2620251871u, SyraLin.Math.Matrix.Identity);

                // light props
                m_COLORPipeline.AmbientLightColor               = GetInstanceValue<Vector3>(instanceData, 2420393779u, SyraLin.Math.Vector3.Zero);
                m_COLORPipeline.DiffuseLightColor               = GetInstanceValue<Vector3>(instanceData, 637233006u, SyraLin.Math.Vector3.Zero);
                m_COLORPipeline.DiffuseLightDirection           = GetInstanceValue<Vector3>(instanceData, 2309590114u, SyraLin.Math.Vector3.Zero);

                m_COLORPipeline.CameraPosition                  = GetInstanceValue<Vector3>(instanceData, 3416548898u, SyraLin.Math.Vector3.Zero);

                // fog params
                m_COLORPipeline.FogParameter                    = GetInstanceValue<Vector2>(instanceData, 452177557u, SyraLin.Math.Vector2.Zero);
                m_COLORPipeline.FogColor                        = GetInstanceValue<Vector3>(instanceData, 2204796701u, SyraLin.Math.Vector3.Zero);

                // cloud parameters
                m_COLORPipeline.CloudParameter                  = GetInstanceValue<Vector2>(instanceData, 1006266007u, SyraLin.Math.Vector2.Zero);


                // skinning
                m_COLORPipeline.BoneMatrices                    = GetInstanceValue<float[]>(instanceData, 947348425u, null, 1);

                // lighting
                m_COLORPipeline.LightGridScaleAndOffset         = GetInstanceValue<Vector4>(instanceData, 3747667810u, SyraLin.Math.Vector4.Zero);

                // cloud
                m_COLORPipeline.CloudTextureScaleAndOffset      = GetInstanceValue<Vector4>(instanceData, 3184470244u, SyraLin.Math.Vector4.Zero);

                // maps
                m_COLORPipeline.CloudMap                        = GetInstanceValue<ITexture>(instanceData, 2790505435u, null);
                m_COLORPipeline.FogMap                          = GetInstanceValue<ITexture>(instanceData, 2180076221u, null);    

                // shadows
                m_COLORPipeline.ShadowMap                       = GetInstanceValue<ITexture>(instanceData, 2841089534u, null);
                m_COLORPipeline.ShadowParameter                 = GetInstanceValue<Vector4>(instanceData, 2522133277u, SyraLin.Math.Vector4.Zero);

                // Set after all fields are written, so the context receives the finished
                // configuration for this draw.
                deviceContext.SetPipelineConfiguration(m_COLORPipeline);

                return true;
        }

        return false;
    }   

    // sets diffuse map and initiates an async load procedure that will update the map when finished
    public void SetDiffuseMap(ResourceManager resManager, string path)
    {
        // A repeat of the current path starts no second load. The path is stored before the load,
        // so a repeat call made while loading is also skipped.
        if (path == m_DiffuseMapPath)
            return;

        m_DiffuseMapPath = path;
        // The boxed int 0 comes back as TextureLoaded's context and selects the diffuse slot; the
        // normal and parameter setters pass 1 and 2.
        resManager.LoadTexture(path, TextureLoaded, 0, null, ResourceManager.ETextureFormat.Default);
    }

    public void SetNormalMap(ResourceManager resManager, string path)
    {
        if (path == m_NormalMapPath)
            return;

        m_NormalMapPath = path;
        resManager.LoadTexture(path, TextureLoaded, 1, null, ResourceManager.ETextureFormat.Default);
    }

    public void SetParameterMap(ResourceManager resManager,string path)
    {
        if (path == m_ParameterMapPath)
            return;

        m_ParameterMapPath = path;
        resManager.LoadTexture(path, TextureLoaded, 2, null, ResourceManager.ETextureFormat.Default);
    }

    // runtime fog factor
    public float FogFactor { set { m_COLORPipeline.FogFactor = value; } }

    // runtime ambient factor
    public float AmbientFactor { set { m_COLORPipeline.AmbientFactor = value; } }


    // color transfer toggle
    public bool EnableColorTransfer { set { m_COLORPipeline.EnableColorTransfer = value; } }

    // color transfer: Red
    public Vector4 ColorTransferRed { set { m_COLORPipeline.ColorTransferRed = value; } }

    // color transfer: Green
    public Vector4 ColorTransferGreen { set { m_COLORPipeline.ColorTransferGreen = value; } }

    // color transfer: Blue
    public Vector4 ColorTransferBlue { set { m_COLORPipeline.ColorTransferBlue = value; } }

    // enable model faction coloration
    public bool EnableFactionColor { set { m_COLORPipeline.EnableFactionColor = value; } }

    // model faction color
    public Vector4 ColorFaction { set { m_COLORPipeline.ColorFaction = value; } }


    // disable cloud sampling
    public bool DisableClouds { set { m_COLORPipeline.DisableClouds = value; } }

    // shadow response function
    public Vector3 ShadowResponse { set { m_COLORPipeline.ShadowResponse = value; } }

    // disable the diffuse light sampling
    public bool DisableDiffuseLight { set { m_COLORPipeline.DisableDiffuseLight = value; } }

    public void SetTexture(int slot, ITexture texture)
    {
        switch (slot)
        {
            // Clearing the path marks the slot as directly assigned. A later SetDiffuseMap with
            // the previous path then starts a fresh load instead of being skipped.
            case 0: m_DiffuseMapPath = string.Empty; TextureLoaded(texture, 0); break;
            case 1: m_NormalMapPath = string.Empty; TextureLoaded(texture, 1); break;
            case 2: m_ParameterMapPath = string.Empty; TextureLoaded(texture, 2); break;
        }
    }

    public void SetByHashId(uint tag, object value)
    {
        switch (tag)
        {
            // Unboxing needs the exact boxed type, so a double passed for FogFactor throws.
            // Unknown tags are ignored.
            case 1460528842u                                : FogFactor = (float)value; break;
            case 1815914950u                                : AmbientFactor = (float)value; break;
            case 820898684u                                 : EnableColorTransfer = (bool)value; break;
            case 2691116012u                                : ColorTransferRed = (Vector4)value; break;
            case 3374463334u                                : ColorTransferGreen = (Vector4)value; break;
            case 1255668770u                                : ColorTransferBlue = (Vector4)value; break;
            case 4215464315u                                : EnableFactionColor = (bool)value; break;
            case 2292551813u                                : ColorFaction = (Vector4)value; break;                      
            case 2666393163u                                : DisableClouds = (bool)value; break;       
            case 2614762570u                                : ShadowResponse = (Vector3)value; break;
            case 2020021676u                                : DisableDiffuseLight = (bool)value; break;
        }
    }

    public int GetTextureSlotByHash(uint tag)
    {
        switch (tag)
        {
            // Slots 0, 1 and 2 are the diffuse, normal and parameter maps accepted by SetTexture;
            // unknown tags return -1.
            case 3342671013u: return 0;
            case 3071049893u: return 1;
            case 2848336197u: return 2;
        }
        return -1;
    }

    public IMaterial Clone(ResourceManager manager)
    {
        // CopyFrom carries over the values set through the write-only properties, which the
        // material itself does not store. For each slot a stored path wins, so the clone issues
        // its own load and receives the texture later through its callback. The texture object is
        // copied only when the slot was assigned directly.
        var clone = new WOTDefault(manager.Device);

        // clone pipeline state
        clone.m_COLORPipeline.CopyFrom(m_COLORPipeline);

        // setup texture units
        if (!string.IsNullOrEmpty(m_DiffuseMapPath))        clone.SetDiffuseMap(manager, m_DiffuseMapPath);
        else if (m_DiffuseMap != null)                      clone.SetTexture(0, m_DiffuseMap);

        if (!string.IsNullOrEmpty(m_NormalMapPath))         clone.SetNormalMap(manager, m_NormalMapPath);
        else if (m_NormalMap != null)                       clone.SetTexture(1, m_NormalMap);

        if (!string.IsNullOrEmpty(m_ParameterMapPath))      clone.SetParameterMap(manager, m_ParameterMapPath);
        else if (m_ParameterMap != null)                    clone.SetTexture(2, m_ParameterMap);

        // done
        return clone;
    }

    // texture load callback
    public void TextureLoaded(ITexture texture, object context)
    {
        // context must be a boxed int or the cast throws. An unknown slot number changes nothing.
        switch ((int)context)
        {
            case 0: m_DiffuseMap = texture; m_COLORPipeline.DiffuseMap = texture; break;
            case 1: m_NormalMap = texture; m_COLORPipeline.NormalMap = texture; break;
            case 2: m_ParameterMap = texture; m_COLORPipeline.ParameterMap = texture; break;
        }
    }


    private T GetInstanceValue<T>(IInstanceData[] instanceData, uint tag, T defaultValue, int maxScan = int.MaxValue)
    {
        // Walks backwards, so later sets override earlier ones. With 5 sets and maxScan 2, start
        // is 3 and only indexes 4 and 3 are checked; BoneMatrices passes 1, so only the last set
        // is searched. An empty array returns the default.
        var start = System.Math.Max(0, instanceData.Length - maxScan);
        for (var i = instanceData.Length - 1; i >= start; i--)
        {
            var data = instanceData[i];
            // Null entries are skipped rather than ending the search.
            if (data == null)
                continue;

            var slot = data.GetSlotByTag(tag);
            // The first hit from the end is returned, and its value is cast to T, which throws if
            // the stored type differs.
            if (slot != -1)
                return (T)data.GetValue(slot);
        }
        return defaultValue;
    }        
    #endregion

}
