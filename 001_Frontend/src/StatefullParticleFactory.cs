using System;
using System.Collections.Generic;
using OpenTK.Graphics.ES20;
using SyraLin.Display;
using SyraLin.Display.Pipeline;
using SyraLin.Display.OpenGLES2;
using SyraLin.Display.OpenGLES2.PipelineConfig;
using SyraLin.Math;

public class StatefullParticleFactory : Factory
{
    private int m_Revision;
    internal class ProgramInformation
    {
        public int m_Program;
        public DataSignature m_InputSignature;

        public int m_uWorldToClipLocation;
        public Matrix uWorldToClipShadow;
        public int m_ScaleLocation;
        public Vector4 ScaleShadow;
        public int m_ColorLocation;
        public Vector4 ColorShadow;
        public int m_LodBiasLocation;
        public float LodBiasShadow;
        public int m_BillboardObjectXAxisLocation;
        public Vector3 BillboardObjectXAxisShadow;
        public int m_BillboardObjectYAxisLocation;
        public Vector3 BillboardObjectYAxisShadow;
        public int m_SoftBillboardParamsLocation;
        public Vector4 SoftBillboardParamsShadow;
        public int m_DistortionBillboardParamsLocation;
        public Vector4 DistortionBillboardParamsShadow;
        public int m_AdditionalTransformLocation;
        public Matrix AdditionalTransformShadow;
        public int m_PivotLocation;
        public Vector4 PivotShadow;
        public int m_ObjectToCameraLocation;
        public Vector4 ObjectToCameraShadow;
        public int m_OffsetToCameraLocation;
        public float OffsetToCameraShadow;
        public int m_TextureOffsetZoomLocation;
        public Vector4 TextureOffsetZoomShadow;
        public int m_TextureScaleTilingLocation;
        public Vector4 TextureScaleTilingShadow;
        public int m_WorldToViewZLocation;
        public Vector4 WorldToViewZShadow;
        public int m_AlphaTestRefLocation;
        public float AlphaTestRefShadow;
        public int m_HighlightFactorLocation;
        public float HighlightFactorShadow;
    }
    
    protected DeviceState m_State = new DeviceState ();
    protected Dictionary<uint, int> m_VertexShaders = new Dictionary<uint, int> ();
    protected Dictionary<uint, int> m_PixelShaders = new Dictionary<uint, int> ();

    private Dictionary<uint, ProgramInformation> m_Programs = new Dictionary<uint, ProgramInformation> ();

    public StatefullParticleFactory ()
    {
        m_State.m_BlendEnabled = true;
        m_State.m_BlendEquationRGB = ConvertFunction (BlendFunction.Add);
        m_State.m_BlendSourceRGB = ConvertBlendSource (BlendSource.One);
        m_State.m_BlendDestinationRGB = ConvertBlendSource (BlendSource.OneMinusSourceAlpha);
        m_State.m_BlendDestinationAlpha = ConvertBlendSource (BlendSource.One);
        m_State.m_BlendSourceAlpha = ConvertBlendSource (BlendSource.Zero);
    }
    
    public override IPipelineConfiguration CreateInstance()
    {
        return new StatefullParticleInstance (this);
    }

    public override void Reset()
    {
        m_VertexShaders.Clear();
        m_PixelShaders.Clear();
        m_Programs.Clear();
        m_Revision++;
    }

    public override int GetTextureSlot( string name )
    {
        switch( name )
        {
            case "Texture":       return 0;
            case "MaskTexture":   return 1;
        }
        return -1;
    }
 
    public override string Name { get { return "StatefullParticle"; } }

    /// <summary>
    /// Parameter slots, in the order GetParameterSlot hands them out.
    /// </summary>
    internal enum ParameterMapping
    {
        WORLD_2_VIEW_Z, WORLD_2_CLIP, SCALE, COLOR, LOD_BIAS, BILLBOARD_OBJECT_X_AXIS, BILLBOARD_OBJECT_Y_AXIS,
        SOFT_BILLBOARD_PARAMS, DISTORTION_BILLBOARD_PARAMS, ADDITIONAL_TRANSFORM, PIVOT, OBJECT_TO_CAMERA,
        OFFSET_TO_CAMERA, TEXTURE_OFFSET_ZOOM, TEXTURE_SCALE_TILING, ALPHA_MASK, ORIENTATION_MODE,
        CAMERA_OFFSET_MODE, ALPHA_TEST_REF, BLEND_MODE, HIGHLIGHT_FACTOR, DEPTH_WRITE
    }

    public override int GetParameterSlot( string name )
    {
        switch( name )
        {
            case "WorldToViewZ":                return 0;
            case "WorldToClip":                 return 1;
            case "Scale":                       return 2;
            case "Color":                       return 3;
            case "LodBias":                     return 4;
            case "BillboardObjectXAxis":        return 5;
            case "BillboardObjectYAxis":        return 6;
            case "SoftBillboardParams":         return 7;
            case "DistortionBillboardParams":   return 8;
            case "AdditionalTransform":         return 9;
            case "Pivot":                       return 10;
            case "ObjectToCamera":              return 11;
            case "OffsetToCamera":              return 12;
            case "TextureOffsetZoom":           return 13;
            case "TextureScaleTiling":          return 14;
            case "AlphaMask":                   return 15;
            case "OrientationMode":             return 16;
            case "CameraOffsetMode":            return 17;
            case "AlphaTestRef":                return 18;
            case "BlendMode":                   return 19;
            case "HighlightFactor":             return 20;
            case "DepthWrite":                  return 21;
        }
        return -1;
    }

    #region GL Shader
    
    internal bool Update( StatefullParticleInstance instance )
    {       
        uint vertexShaderConfig = 0u;
        vertexShaderConfig |= (instance.ALPHAMASK & 1u);
        vertexShaderConfig |= (instance.ORIENTATION & 7u) << 1;
        vertexShaderConfig |= (instance.CAMERA_OFFSET_MODE & 3u) << 4;

        uint pixelShaderConfig = 0u;
        pixelShaderConfig |= instance.PS_ALPHAMASK & 1u;
        pixelShaderConfig |= (instance.ALPHATEST & 1u) << 1;
        pixelShaderConfig |= (instance.BLENDMODE & 7u) << 2;

        pixelShaderConfig |= (instance.TEXTUREALPHA & 1u) << 5;

        uint programConfig = (vertexShaderConfig << 16) | pixelShaderConfig;
        
        ProgramInformation programInfo = null;
        bool FoundNow = false;

        if( m_Revision != instance.m_Revision )
        {
            instance.m_Revision = m_Revision;
            instance.m_CurrentProgrammVariant = System.UInt32.MaxValue;
        }

        if( programConfig == instance.m_CurrentProgrammVariant )
        {
            programInfo = instance.m_CurrentProgram;
        }
        else
        {
            instance.m_CurrentProgrammVariant = programConfig;
            
            if( !m_Programs.TryGetValue( programConfig, out programInfo ) )
            {
                int vertexShader;
                int pixelShader;

                // vertex shader

                if( !m_VertexShaders.TryGetValue( vertexShaderConfig, out vertexShader ) )
                {
                    var vertexShaderConfiguration = new System.Text.StringBuilder();
                    vertexShaderConfiguration.Append( "#define " ); vertexShaderConfiguration.Append( "ALPHAMASK" ); vertexShaderConfiguration.Append( ' ' ); vertexShaderConfiguration.Append( vertexShaderConfig & 1u ); vertexShaderConfiguration.AppendLine();
                    vertexShaderConfiguration.Append( "#define " ); vertexShaderConfiguration.Append( "ORIENTATION" ); vertexShaderConfiguration.Append( ' ' ); vertexShaderConfiguration.Append( (vertexShaderConfig >> 1) & 7u ); vertexShaderConfiguration.AppendLine();
                    vertexShaderConfiguration.Append( "#define " ); vertexShaderConfiguration.Append( "CAMERA_OFFSET_MODE" ); vertexShaderConfiguration.Append( ' ' ); vertexShaderConfiguration.Append( (vertexShaderConfig >> 4) & 3u ); vertexShaderConfiguration.AppendLine();
                    
                    vertexShader = m_Device.CreateShader( All.VertexShader, VertexShaderCode, vertexShaderConfiguration.ToString() );  
                    m_VertexShaders.Add( vertexShaderConfig, vertexShader );
                }

                // pixel shader

                if( !m_PixelShaders.TryGetValue( pixelShaderConfig, out pixelShader ) )
                {
                    var pixelShaderConfiguration = new System.Text.StringBuilder();
                    pixelShaderConfiguration.Append( "#define " ); pixelShaderConfiguration.Append( "PS_ALPHAMASK" ); pixelShaderConfiguration.Append( ' ' ); pixelShaderConfiguration.Append( pixelShaderConfig & 1u ); pixelShaderConfiguration.AppendLine();
                    pixelShaderConfiguration.Append( "#define " ); pixelShaderConfiguration.Append( "ALPHATEST" ); pixelShaderConfiguration.Append( ' ' ); pixelShaderConfiguration.Append( (pixelShaderConfig >> 1) & 1u ); pixelShaderConfiguration.AppendLine();
                    pixelShaderConfiguration.Append( "#define " ); pixelShaderConfiguration.Append( "BLENDMODE" ); pixelShaderConfiguration.Append( ' ' ); pixelShaderConfiguration.Append( (pixelShaderConfig >> 2) & 7u ); pixelShaderConfiguration.AppendLine();

                    pixelShaderConfiguration.Append( "#define " ); pixelShaderConfiguration.Append( "TEXTUREALPHA" ); pixelShaderConfiguration.Append( ' ' ); pixelShaderConfiguration.Append( (pixelShaderConfig >> 5) & 1u ); pixelShaderConfiguration.AppendLine();
                    
                    pixelShader = m_Device.CreateShader( All.FragmentShader, PixelShaderCode, pixelShaderConfiguration.ToString() );
                    m_PixelShaders.Add( pixelShaderConfig, pixelShader );
                }

                programInfo = new ProgramInformation();
                programInfo.m_Program = m_Device.CreateProgramm( vertexShader, pixelShader );
                DataSignatureElement[] signatureElements = m_Device.GetProgramInputSignature( programInfo.m_Program );
                programInfo.m_InputSignature = (DataSignature)m_Device.CreateDataSignature( signatureElements, 0 );
                m_Programs.Add( programConfig, programInfo );

                FoundNow = true;
            }

            instance.m_CurrentProgram = programInfo;
        }

        m_State.m_Program = programInfo.m_Program;
        m_State.m_VertexInputSignature = programInfo.m_InputSignature;
        m_State.m_DepthMask = instance.DepthWrite;
        
        m_Device.SetDeviceState( m_State );
        
        if( FoundNow )
        {
            var uTexture = m_Device.GetUniformLocation( programInfo.m_Program, "tTexture" );
            if( uTexture != -1 )
                SetInt( uTexture, 0 );

            var uTextureAlpha = m_Device.GetUniformLocation( programInfo.m_Program, "tTextureAlpha" );
            if( uTextureAlpha != -1 )
                SetInt( uTextureAlpha, 1 );

            var uMaskTexture = m_Device.GetUniformLocation( programInfo.m_Program, "tMaskTexture" );
            if( uMaskTexture != -1 )
                SetInt( uMaskTexture, 2 );

            programInfo.m_uWorldToClipLocation = m_Device.GetUniformLocation( programInfo.m_Program, "uWorldToClip" );
            
            programInfo.m_ScaleLocation = m_Device.GetUniformLocation( programInfo.m_Program, "Scale" );
            
            programInfo.m_ColorLocation = m_Device.GetUniformLocation( programInfo.m_Program, "Color" );
            
            programInfo.m_LodBiasLocation = m_Device.GetUniformLocation( programInfo.m_Program, "LodBias" );
            
            programInfo.m_BillboardObjectXAxisLocation = m_Device.GetUniformLocation( programInfo.m_Program, "BillboardObjectXAxis" );
            
            programInfo.m_BillboardObjectYAxisLocation = m_Device.GetUniformLocation( programInfo.m_Program, "BillboardObjectYAxis" );
            
            programInfo.m_SoftBillboardParamsLocation = m_Device.GetUniformLocation( programInfo.m_Program, "SoftBillboardParams" );
            
            programInfo.m_DistortionBillboardParamsLocation = m_Device.GetUniformLocation( programInfo.m_Program, "DistortionBillboardParams" );

            programInfo.m_AdditionalTransformLocation = m_Device.GetUniformLocation( programInfo.m_Program, "AdditionalTransform" );
            
            programInfo.m_PivotLocation = m_Device.GetUniformLocation( programInfo.m_Program, "Pivot" );
            
            programInfo.m_ObjectToCameraLocation = m_Device.GetUniformLocation( programInfo.m_Program, "ObjectToCamera" );
            
            programInfo.m_OffsetToCameraLocation = m_Device.GetUniformLocation( programInfo.m_Program, "OffsetToCamera" );
            
            programInfo.m_TextureOffsetZoomLocation = m_Device.GetUniformLocation( programInfo.m_Program, "TextureOffsetZoom" );
            
            programInfo.m_TextureScaleTilingLocation = m_Device.GetUniformLocation( programInfo.m_Program, "TextureScaleTiling" );
            
            programInfo.m_WorldToViewZLocation = m_Device.GetUniformLocation( programInfo.m_Program, "WorldToViewZ" );
            
            programInfo.m_AlphaTestRefLocation = m_Device.GetUniformLocation( programInfo.m_Program, "AlphaTestRef" );

            programInfo.m_HighlightFactorLocation = m_Device.GetUniformLocation( programInfo.m_Program, "HighlightFactor" );
        }

        m_Device.SetTexture( 0, instance.Texture );
        m_Device.SetTexture( 2, instance.MaskTexture );
        
        if( programInfo.m_uWorldToClipLocation != -1 )
        {
            SetMat4Shadow( programInfo.m_uWorldToClipLocation, instance.WorldToClip, ref programInfo.uWorldToClipShadow );
        }
        if( programInfo.m_ScaleLocation != -1 )
        {
            SetVec4Shadow( programInfo.m_ScaleLocation, instance.Scale, ref programInfo.ScaleShadow );
        }
        if( programInfo.m_ColorLocation != -1 )
        {

            SetVec4Shadow( programInfo.m_ColorLocation, instance.Color, ref programInfo.ColorShadow );
        }
        if( programInfo.m_LodBiasLocation != -1 )
        {

            SetFloatShadow( programInfo.m_LodBiasLocation, instance.LodBias, ref programInfo.LodBiasShadow );
        }
        if( programInfo.m_BillboardObjectXAxisLocation != -1 )
        {
            SetVec3Shadow( programInfo.m_BillboardObjectXAxisLocation, instance.BillboardObjectXAxis, ref programInfo.BillboardObjectXAxisShadow );
        }
        if( programInfo.m_BillboardObjectYAxisLocation != -1 )
        {
            SetVec3Shadow( programInfo.m_BillboardObjectYAxisLocation, instance.BillboardObjectYAxis, ref programInfo.BillboardObjectYAxisShadow );
        }
        if( programInfo.m_SoftBillboardParamsLocation != -1 )
        {
            SetVec4Shadow( programInfo.m_SoftBillboardParamsLocation, instance.SoftBillboardParams, ref programInfo.SoftBillboardParamsShadow );
        }
        if( programInfo.m_DistortionBillboardParamsLocation != -1 )
        {
            SetVec4Shadow( programInfo.m_DistortionBillboardParamsLocation, instance.DistortionBillboardParams, ref programInfo.DistortionBillboardParamsShadow );
        }
        if( programInfo.m_AdditionalTransformLocation != -1 )
        {
            SetMat4Shadow( programInfo.m_AdditionalTransformLocation, instance.AdditionalTransform, ref programInfo.AdditionalTransformShadow );
        }
        if( programInfo.m_PivotLocation != -1 )
        {
            SetVec4Shadow( programInfo.m_PivotLocation, instance.Pivot, ref programInfo.PivotShadow );
        }
        if( programInfo.m_ObjectToCameraLocation != -1 )
        {
            SetVec4Shadow( programInfo.m_ObjectToCameraLocation, instance.ObjectToCamera, ref programInfo.ObjectToCameraShadow );
        }
        if( programInfo.m_OffsetToCameraLocation != -1 )
        {

            SetFloatShadow( programInfo.m_OffsetToCameraLocation, instance.OffsetToCamera, ref programInfo.OffsetToCameraShadow );
        }
        if( programInfo.m_TextureOffsetZoomLocation != -1 )
        {
            SetVec4Shadow( programInfo.m_TextureOffsetZoomLocation, instance.TextureOffsetZoom, ref programInfo.TextureOffsetZoomShadow );
        }
        if( programInfo.m_TextureScaleTilingLocation != -1 )
        {
            SetVec4Shadow( programInfo.m_TextureScaleTilingLocation, instance.TextureScaleTiling, ref programInfo.TextureScaleTilingShadow );
        }
        if( programInfo.m_WorldToViewZLocation != -1 )
        {
            SetVec4Shadow( programInfo.m_WorldToViewZLocation, instance.WorldToViewZ, ref programInfo.WorldToViewZShadow );
        }
        if( programInfo.m_AlphaTestRefLocation != -1 )
        {

            SetFloatShadow( programInfo.m_AlphaTestRefLocation, instance.AlphaTestRef, ref programInfo.AlphaTestRefShadow );
        }
        if( programInfo.m_HighlightFactorLocation != -1 )
        {

            SetFloatShadow( programInfo.m_HighlightFactorLocation, instance.HighlightFactor, ref programInfo.HighlightFactorShadow );
        }

        return true;
    }

    #endregion

    private string VertexShaderCode
    {
        get
        {

            return @"attribute vec3 POSITION;
attribute vec4 PARAM1;
attribute vec4 DIFFUSE;
attribute vec4 EMISSIVE;
attribute vec2 TEXCOORD;
attribute vec4 PARAM2;

varying vec4 vTexCoord;			// xy: TexCoord, z: particleDepth, w: hardnessModifier (both needed by the soft particle versions of the shaders)
varying vec4 vColor;			// Color (in case a distortion particle premultipled by attenuation)

/*#if LODBIAS == 1
uniform	float LodBias		: TEXCOORD4;
#endif*/

// notyet vec2 LightMapCoord		: TEXCOORD6;

uniform mat4 uWorldToClip;

uniform vec4 Color;
uniform float LodBias;
uniform vec3 BillboardObjectXAxis;
uniform vec3 BillboardObjectYAxis;

uniform vec4 SoftBillboardParams;	// xy: depth scale and ~offset, w: hardnessModifier
uniform vec4 DistortionBillboardParams;	// x: constant attenuation yz: fall off start/end w: distortion particle yes/no
//vec4x3 ObjectToView;
uniform mat4 AdditionalTransform;
uniform vec4 Pivot;
uniform vec4 Scale;
uniform vec4 ObjectToCamera;
uniform float OffsetToCamera;
uniform vec4 TextureOffsetZoom;
uniform vec4 TextureScaleTiling;
uniform vec4 WorldToViewZ;


void main()
{
	vec3 worldPosition = POSITION.xyz; // sfp particles are already in world space!
	vec3 CamToWorldDir = normalize(WorldToViewZ.xyz);
	vec4 clipPosition = vec4(0.0, 0.0, 0.0, 0.0);
	vec4 Params1 = PARAM1;

#if ORIENTATION == 0
	vec3 XDir = normalize(cross(vec3(0.0, 1.0, 0.0), CamToWorldDir));
	vec3 YDir = cross(XDir, CamToWorldDir);
	vec3 X = (cos(PARAM2.x) * XDir + -sin(PARAM2.x) * YDir) * PARAM2.w;
	vec3 Y = (sin(PARAM2.x) * XDir + cos(PARAM2.x) * YDir) * PARAM2.w;
	worldPosition += (((Params1.x - 0.5) * 2.0) * X) + (((Params1.y - 0.5) * 2.0) * Y);
	clipPosition = uWorldToClip * vec4(worldPosition, 1);
#endif

#if ORIENTATION == 1
	vec3 Y = normalize(PARAM2.xyz) * PARAM2.w;
	vec3 X = cross(CamToWorldDir, normalize(Y)) * PARAM2.w;
	worldPosition += (((Params1.x - 0.5) * 2.0) * X) + (((Params1.y - 0.5) * 2.0) * Y);
	clipPosition = uWorldToClip * vec4(worldPosition, 1);
#endif

#if ORIENTATION == 2
	float s = sin(PARAM2.x) * PARAM2.w;
	float c = cos(PARAM2.x) * PARAM2.w;
	vec3 X = vec3(c, 0.0, -s);
	vec3 Y = vec3(s, 0.0, c);
	worldPosition += ((-(Params1.x - 0.5) * 2.0) * X) + (((Params1.y - 0.5) * 2.0) * Y);
	clipPosition = uWorldToClip * vec4(worldPosition, 1);
#endif

/*#if ORIENTATION == 3
	vec3 DirZ = normalize(PARAM2.xyz);
	vec3 DirX = normalize(cross(DirZ, vec3(0.073f, 1.0, 0.042f)));
	vec3 DirY = cross(DirZ, DirX);
	vec3 X = (cos(Params1.z * PI2) * DirX + -sin(Params1.z * PI2) * DirY) * PARAM2.w;
	vec3 Y = (sin(Params1.z * PI2) * DirX + cos(Params1.z * PI2) * DirY) * PARAM2.w;
	worldPosition += (((Params1.x - 0.5) * 2.0) * X) + (((Params1.y - 0.5) * 2.0) * Y);
	clipPosition = uWorldToClip * vec4( worldPosition, 1 );
#endif*/

	// only works because for sfp, object space == world space
	//vec3 viewPosition = mul( vec4( worldPosition, 1 ), ObjectToView );

	gl_Position = clipPosition;

	//	#if VERTEXCOLORDIFFUSE == 1
	vColor = DIFFUSE;
	/*	#else
	vColor = Color;
	#endif*/

	//	#if VERTEXCOLOREMISSIVE == 1
	vColor += EMISSIVE;
	//	#endif

	vTexCoord = vec4(TEXCOORD.xy, 0, 0);

	// stuff for soft particles	
	//	Out.TexCoord.z = SoftBillboardParams.y / (Out.Position.z/Out.Position.w - SoftBillboardParams.x);
	//	Out.TexCoord.w = SoftBillboardParams.w;// / half_diagonal;
	//	Out.SoftParticleCoords = mul( ClipToTex, Out.Position );

	// additional attenuation for distortion particles (depending on viewing distance)
	/*	Out.Color.a *= DistortionBillboardParams.w > 0 ?
	( DistortionBillboardParams.x * ( 1.0 - linstep( DistortionBillboardParams.y, DistortionBillboardParams.z, viewPosition.z ) ) )
	:
	1.0;*/

	//	Out.FogInfo = FogVertex( worldPosition.xyz );
	//	Out.LightMapCoord = GetLightMapCoords( worldPosition.xyz );

	/*	#if LODBIAS == 1
	Out.LodBias = Params1.w * 3.0;
	#endif*/
}

";
        }
    }

    private string PixelShaderCode
    {
        get
        {
            return @"precision mediump float;
varying highp vec4 vTexCoord;
varying lowp vec4 vColor;

uniform sampler2D tTexture;

#if TEXTUREALPHA == 1
uniform sampler2D tTextureAlpha;
#endif

uniform float HighlightFactor;

#if ALPHATEST == 1

uniform float AlphaTestRef;

void AlphaTest (float alpha)
{
	if (alpha < AlphaTestRef)
		discard;
}

#else

void AlphaTest (float alpha)
{
}
#endif

void main()
{
/*	#if LODBIAS == 1
		float4 TexCoord = float4(input.TexCoord.x, input.TexCoord.y, 0, input.LodBias);
		#if ALPHAONLY == 1
			half4 colorMap = half4( 1, 1, 1, tex2Dbias( Texture, TexCoord ).a );
		#else
			half4 colorMap = tex2Dbias( Texture, TexCoord );
		#endif
	#else
		#if ALPHAONLY == 1
			half4 colorMap = half4( 1, 1, 1, tTexture.Sample(tTextureSampler, input.TexCoord).a );
		#else*/
			#if TEXTUREALPHA == 1
				vec4 colorMap;
		
				colorMap.xyz = texture2D(tTexture, vTexCoord.xy).xyz;
				colorMap.w = texture2D(tTextureAlpha, vTexCoord.xy).y;
			#else
				vec4 colorMap = texture2D(tTexture, vTexCoord.xy);
			#endif
/*		#endif
	#endif*/

	vec4 result = colorMap * vColor;
	
/*	#if PS_ALPHAMASK == 1
		result.a *= tMaskTexture.Sample(tMaskTextureSampler, input.MaskCoord).a;
	#endif*/
	
	//AlphaTest (result.a);
		
/*	#if BLENDMODE == 1 // Add
	  result.rgb *= HighlightFactor;
	  //result.a = FOWPixelAlpha(result.a, input.LightMapCoord.xy);
	#endif

	#if BLENDMODE == 2 // AddSoft
		result.rgb *= HighlightFactor;
		//result.a = FOWPixelAlpha(result.a, input.LightMapCoord.xy);
	#endif

	#if BLENDMODE == 3 // Subtract
		result.rgb *= HighlightFactor;
		//result.a = FOWPixelAlpha(result.a, input.LightMapCoord.xy);
	#endif

	#if BLENDMODE == 4 // Multiply
		result.rgb *= HighlightFactor;
		//result.a = FOWPixelAlpha(result.a, input.LightMapCoord.xy);
	#endif

	#if BLENDMODE == 5 // Blend
		result.rgb *= HighlightFactor;
		//result.rgb = FogPixel( result, input.FogInfo);
		//result.a = FOWPixelAlpha(result.a, input.LightMapCoord.xy);
	#endif*/

/* Min/Max not supported yet
	#if BLENDMODE == 6 // Min
		result.rgb *= HighlightFactor;
		result.rgb = FogPixel( result, input.FogInfo);
		result.a = FOWPixelAlpha(result.a, input.LightMapCoord.xy);
		result = ( 1 - result.a ) + result.a * result;
	#endif

	#if BLENDMODE == 7 // Max
		result.rgb = result.a * result.rgb;
		result.rgb *= HighlightFactor;
		result.rgb = FogPixel( result, input.FogInfo);
		result.a = FOWPixelAlpha(result.a, input.LightMapCoord.xy);
	#endif
*/
	result.rgb = result.a * result.rgb;

	gl_FragColor = result;
}

";
        }

    }

}
