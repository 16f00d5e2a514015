/*
 * Holds scene lighting, fog, cloud and shadow parameters, with each color and direction split into
 * X, Y and Z floats. The floats are 0 until loaded, and LightScale, a reference type, stays null
 * unless the data supplies it.
 */
namespace GameStaticData {
public class SceneParameter
{
    public float AmbientLightColorX;

    public float AmbientLightColorY;

    public float AmbientLightColorZ;

    public float DiffuseLightColorX;

    public float DiffuseLightColorY;

    public float DiffuseLightColorZ;

    public float DiffuseLightDirectionX;

    public float DiffuseLightDirectionY;

    public float DiffuseLightDirectionZ;

    public float FogColorX;

    public float FogColorY;

    public float FogColorZ;

    public float FogParameter1Min;

    public float FogParameter1Max;

    public float FogParameter2Min;

    public float FogParameter2Max;

    /// <summary>
    /// The cloud and shadow values carry a DefaultValue of 0, so the serializer leaves zero values
    /// out when writing.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public float CloudParameterMax;

    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public float CloudParameterMin;

    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public float ShadowOpacity;

    [global::System.ComponentModel.DefaultValueAttribute(null )]
    public GameStaticData.Util.MDVector3 LightScale;
}
}//namespace GameStaticData
