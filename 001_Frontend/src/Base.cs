/*
 * Material that feeds one render pass of a "Base" pipeline configuration: Apply copies transforms,
 * lighting, fog, light-grid and bone values from instance data into the configuration and sets it
 * on the device context. Three texture slots are filled either by path, loaded through
 * ResourceManager with TextureLoaded as the callback, or by a texture given directly.
 * TextureLoaded keeps each texture in a field and also writes it to the pipeline, so textures
 * persist across Apply calls. Clone rebuilds a material from those fields, and BaseMaterialFactory
 * creates a fresh material for each device request.
 */
using System;
using SyraLin.Display;
using SyraLin.Display.OpenGLES2.PipelineConfig;
using SyraLin.Draw;
using SyraLin.Math;

public partial class Base : IMaterial
{
	public Base(IDevice device)
	{
		// The one pipeline object made here receives every later write from Apply and
		// TextureLoaded.
		m_COLORPipeline = (IBase) device.CreatePipelineConfiguration ("Base");
	}

	public bool Apply (UInt32 renderPass, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position)
	{
		// Only this one pass tag configures the pipeline and returns true; any other pass returns
		// false and leaves the device context untouched.
		switch (renderPass)
		{
		case 2432862809u:
			{
				// Each lookup prefers later instance-data entries, and a missing tag falls back to
				// the default shown, so an absent alpha becomes 0.
				m_COLORPipeline.Alpha = GetInstanceValue<float>(instanceData,287381102u,0);
				m_COLORPipeline.AmbientLightGridMap = GetInstanceValue<ITexture>(instanceData,2231982306u,null);
				// The object-to-world transform comes from the position argument, not from
				// instance data.
				m_COLORPipeline.ObjectToWorld = position.Matrix;
				m_COLORPipeline.WorldToClip = GetInstanceValue<Matrix>(instanceData,2620251871u,Matrix.Identity);
				m_COLORPipeline.AmbientLightColor = GetInstanceValue<Vector3>(instanceData,2420393779u,Vector3.Zero);
				m_COLORPipeline.DiffuseLightColor = GetInstanceValue<Vector3>(instanceData,637233006u,Vector3.Zero);
				m_COLORPipeline.DiffuseLightDirection = GetInstanceValue<Vector3>(instanceData,2309590114u,Vector3.Zero);
				m_COLORPipeline.CameraPosition = GetInstanceValue<Vector3>(instanceData,3416548898u,Vector3.Zero);
				m_COLORPipeline.FogParameter = GetInstanceValue<Vector2>(instanceData,452177557u,Vector2.Zero);
				m_COLORPipeline.FogColor = GetInstanceValue<Vector3>(instanceData,2204796701u,Vector3.Zero);

				// A maxScan of 1 limits the bone lookup to the last entry; with 3 entries, the
				// scan starts at max(0, 3-1) = 2. A null result makes BaseInstance pick the
				// unskinned shader.
				m_COLORPipeline.BoneMatrices = GetInstanceValue<float[]>(instanceData,947348425u, null, 1);

				m_COLORPipeline.LightGridScaleAndOffset = GetInstanceValue<Vector4>(instanceData,3747667810u,Vector4.Zero);

				deviceContext.SetPipelineConfiguration(m_COLORPipeline);

				return true;
			}

		default:
			return false;
		}
	}

	public void SetDiffuseMap (ResourceManager resManager, string path)
	{
		// A repeated path returns early, so the texture is not loaded again.
		if (path == m_DiffuseMapPath)
		{
			return;
		}

		m_DiffuseMapPath = path;

		// The 0 passed as context comes back to TextureLoaded, which uses it to pick the diffuse
		// slot.
		resManager.LoadTexture(path,TextureLoaded,0,null,ResourceManager.ETextureFormat.Default);

	}

	public void SetDiffuseRampMap (ResourceManager resManager, string path)
	{
		if (path == m_DiffuseRampMapPath)
		{
			return;
		}

		m_DiffuseRampMapPath = path;

		resManager.LoadTexture(path,TextureLoaded,1,null,ResourceManager.ETextureFormat.Default);
	}

	public void SetParameterMap (ResourceManager resManager, string path)
	{
		if (path == m_ParameterMapPath)
		{
			return;
		}

		m_ParameterMapPath = path;
		resManager.LoadTexture(path,TextureLoaded,2,null,ResourceManager.ETextureFormat.Default);
	}

	public void SetTexture(int slot, ResourceManager manager, string path)
	{
		switch (slot)
		{

		case 0:
			SetDiffuseMap(manager,path);
			break;
		case 1:
			SetDiffuseRampMap(manager,path);
			break;
		case 2:
			SetParameterMap(manager,path);
			break;
		}
	}

	/// <summary>
	/// A texture given directly drops the stored path, so Clone shares it instead of reloading.
	/// </summary>
	public void SetTexture(int slot, ITexture texture)
	{
		switch (slot)
		{
		case 0: m_DiffuseMapPath = string.Empty; break;
		case 1: m_DiffuseRampMapPath = string.Empty; break;
		case 2: m_ParameterMapPath = string.Empty; break;
		// An unknown slot returns before the path is cleared and before TextureLoaded is called.
		default: return;
		}
		TextureLoaded(texture, slot);
	}

	/// <summary>
	/// All other pipeline values come from instance data in Apply, so only the textures are
	/// carried over: reloaded by path, or shared when set directly.
	/// </summary>
	public IMaterial Clone(ResourceManager manager)
	{
		Base mtl = new Base(manager.Device);
		string[] paths = { m_DiffuseMapPath, m_DiffuseRampMapPath, m_ParameterMapPath };
		ITexture[] textures = { m_DiffuseMap, m_DiffuseRampMap, m_ParameterMap };
		// For each slot a stored path wins over a stored texture; a slot with neither stays unset
		// on the clone.
		for (int slot = 0; slot < 3; ++slot)
		{
			if (!string.IsNullOrEmpty(paths[slot]))
				mtl.SetTexture(slot, manager, paths[slot]);
			else if (textures[slot] != null)
				mtl.SetTexture(slot, textures[slot]);
		}
		return mtl;
	}

	public void SetByHashId(uint tag, Object value)
	{

	}

	/// <summary>
	/// Returns the same slot numbers SetTexture uses, or -1 for an unknown tag.
	/// </summary>
	public int GetTextureSlotByHash (uint tag)
	{
		switch (tag)
		{
		case 3342671013u:
			return 0;
		case 391993683u:
			return 1;
		case 2848336197u:
			return 2;
		default:
			return -1;
		}
	}

	public void TextureLoaded(ITexture texture, object context)
	{
		// The context is unboxed as int; any other boxed type throws InvalidCastException, and an
		// int outside 0 to 2 changes nothing.
		switch ((int)context)
		{
		case 0:
			m_DiffuseMap = texture;
			m_COLORPipeline.DiffuseMap = texture;
			break;
		case 1:
			m_DiffuseRampMap = texture;
			m_COLORPipeline.DiffuseRampMap = texture;
			break;
		case 2:
			m_ParameterMap = texture;
			m_COLORPipeline.ParameterMap = texture;
			break;
		}
	}



	//  utility functions
	private T GetInstanceValue<T>(IInstanceData[] instanceData, uint tag, T defaultValue, int maxScan = int.MaxValue)
	{
		// Scans backwards from the last entry. With 5 entries and the default maxScan, 5 -
		// int.MaxValue is negative, so the start clamps to 0 and all entries are checked. Null
		// entries are skipped. A found value of another type throws at the cast.
		int iDataIndex = System.Math.Max(0, instanceData.Length - maxScan);
		for (int i = instanceData.Length - 1; i >= iDataIndex; --i)
		{
			IInstanceData data = instanceData[i];

			if (data != null)
			{
				int slot = data.GetSlotByTag(tag);

				if (slot != -1)
				{
					var p = data.GetValue(slot);

					return (T)p;
				}
			}
		}

		return defaultValue;
	}

	private ITexture m_DiffuseMap;
	/// <summary>
	/// Each path is null until first set and empty once a texture is given directly; Clone reads it
	/// to choose between reloading and sharing.
	/// </summary>
	private string m_DiffuseMapPath;
	private ITexture m_DiffuseRampMap;
	private string m_DiffuseRampMapPath;
	private ITexture m_ParameterMap;
	private string m_ParameterMapPath;

	private IBase m_COLORPipeline;
}




public class BaseMaterialFactory : IMaterialFactory
{
	#region Interface IMaterialFactory


	public string Name {
		get {
			return "Base";
		}
	}

	public IMaterial Create (IDevice device)
	{
		var baseMaterial = new Base(device);

		return baseMaterial;
	}

	#endregion
}
