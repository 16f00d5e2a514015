using System.Collections.Generic;
using System.Text;

using SyraLin.Display.OpenGLES2;
using SyraLin.Math;
using SyraLin.Display;
using SyraLin.Display.Pipeline;

using ES2 = OpenTK.Graphics.ES20;

public class UIMeshFactory : global::SyraLin.Display.OpenGLES2.PipelineConfig.Factory
{
	int m_Revision = 0;

	protected DeviceState m_State = new DeviceState();

	protected Dictionary<uint, int> m_VertexShaders = new Dictionary<uint, int>();
	protected Dictionary<uint, int> m_PixelShaders = new Dictionary<uint, int>();

	private Dictionary<uint, ProgramInformation> m_Programs = new Dictionary<uint, ProgramInformation>();

	internal class ProgramInformation
	{
		public int m_Program;
		public DataSignature m_InputSignature;

		public int m_ambientLightColorLocation;
		public Vector3 ambientLightColorShadow;

		public int m_diffuseLightColorLocation;
		public Vector3 diffuseLightColorShadow;

		public int m_diffuseLightDirectionLocation;
		public Vector3 diffuseLightDirectionShadow;

		public int m_uObjToWorldLocation;
		public Matrix uObjToWorldShadow;

		public int m_uWorldToClipLocation;
		public Matrix uWorldToClipShadow;

		public int m_CameraPositionLocation;
		public Vector3 CameraPositionShadow;

		public int m_uBoneMatricesLocation;

		public int m_colorFactionLocation;
		public Vector3 colorFactionShadow;

		public int m_uColorLocation;
		public Vector4 uColorShadow;

		public int m_uColorAdditiveLocation;
		public Vector4 uColorAdditiveShadow;
	}
	
	public UIMeshFactory()
		: base()
	{
		m_State.m_BlendEnabled = true;
		m_State.m_BlendEquationRGB = ConvertFunction( BlendFunction.Add );
		m_State.m_BlendSourceRGB = ConvertBlendSource( BlendSource.One );
		m_State.m_BlendDestinationRGB = ConvertBlendSource( BlendSource.OneMinusSourceAlpha );
		m_State.m_BlendDestinationAlpha = ConvertBlendSource( BlendSource.One );
		m_State.m_BlendSourceAlpha = ConvertBlendSource( BlendSource.Zero );
	}

	#region Methods
	public override IPipelineConfiguration CreateInstance()
	{
		return new UIMeshInstance( this );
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
		switch ( name )
		{
			case "DiffuseMap":
				return 0;

			case "ParameterMap":
				return 1;

			case "NormalMap":
				return 2;
		}
		return -1;
	}

	public override int GetParameterSlot( string name )
	{
		switch ( name )
		{
			case "ObjectToWorld":
				return 0;

			case "WorldToClip":
				return 1;

			case "BoneMatrices":
				return 2;

			case "AmbientLightColor":
				return 3;

			case "DiffuseLightColor":
				return 4;

			case "DiffuseLightDirection":
				return 5;

			case "CameraPosition":
				return 6;

			case "EnableFactionColor":
				return 7;

			case "ColorFaction":
				return 8;

			case "Color":
				return 9;

			case "ColorAdditive":
				return 10;
		}
		return -1;
	}
	#endregion

	#region Properties
	public override string Name
	{
		get { return "UIMesh"; }
	}
	#endregion

	#region Utils
	internal bool Update( UIMeshInstance instance )
	{
		ProgramInformation key = null;
		bool shadowReset = false;
		
		// Build variant
		uint vsVariant = 0;
		vsVariant = vsVariant | ( instance.SKINNING & 0x7 );
		vsVariant = vsVariant | ( ( instance.VSNORMALMAPPING & 0x1 ) << 3 );

		uint psVariant = 0;
		psVariant = psVariant | ( instance.PSNORMALMAPPING & 0x1 );
		psVariant = psVariant | ( ( instance.PSFACTIONCOLOR & 0x1 ) << 1 );
		
		uint finalVariant = ( vsVariant << 16 ) | psVariant;
		
		if ( m_Revision != instance.m_Revision )
		{
			instance.m_Revision = m_Revision;
			instance.m_CurrentProgrammVariant = uint.MaxValue;
		}

		if ( finalVariant == instance.m_CurrentProgrammVariant )
		{
			key = instance.m_CurrentProgram;
		}
		else
		{
			instance.m_CurrentProgrammVariant = finalVariant;

			if ( !m_Programs.TryGetValue( finalVariant, out key ) )
			{
				int VertexShader;
				if ( !m_VertexShaders.TryGetValue( vsVariant, out VertexShader ))
				{
					StringBuilder definesVS = new StringBuilder();
					definesVS.Append( "#define " );
					definesVS.Append( "SKINNING" );
					definesVS.Append( ' ' );
					definesVS.Append( vsVariant & 7 ); //0x7
					definesVS.AppendLine();
					
					definesVS.Append( "#define " );
					definesVS.Append( "VSNORMALMAPPING" );
					definesVS.Append( ' ' );
					definesVS.Append( ( vsVariant >> 3 ) & 1 ); //0x1
					definesVS.AppendLine();

					VertexShader = m_Device.CreateShader( ES2.All.VertexShader, this.VertexShaderCode, definesVS.ToString() );
					m_VertexShaders.Add( vsVariant, VertexShader );
				}

				int PixelShader;
				if ( !m_PixelShaders.TryGetValue( psVariant, out PixelShader) )
				{
					StringBuilder definesPS = new StringBuilder();
					definesPS.Append( "#define " );
					definesPS.Append( "PSNORMALMAPPING" );
					definesPS.Append( ' ' );
					definesPS.Append( psVariant & 1 );
					definesPS.AppendLine();

					definesPS.Append( "#define " );
					definesPS.Append( "PSFACTIONCOLOR" );
					definesPS.Append( ' ' );
					definesPS.Append( ( psVariant >> 1 ) & 1 ); //0x1
					definesPS.AppendLine();

					PixelShader = m_Device.CreateShader( ES2.All.FragmentShader, this.PixelShaderCode, definesPS.ToString() );
					m_PixelShaders.Add( psVariant, PixelShader );
				}

				key = new ProgramInformation();
				key.m_Program = m_Device.CreateProgramm( VertexShader, PixelShader );

				DataSignatureElement[] elements = m_Device.GetProgramInputSignature( key.m_Program );

				key.m_InputSignature = (DataSignature)m_Device.CreateDataSignature( elements, 0 );

				m_Programs.Add( finalVariant, key );
				shadowReset = true;
			}

			instance.m_CurrentProgram = key;
		}

		m_State.m_Program = key.m_Program;
		m_State.m_VertexInputSignature = key.m_InputSignature;
		m_Device.SetDeviceState( m_State );

		if ( shadowReset )
		{
			int TexSlotDiffuseLocation = m_Device.GetUniformLocation( key.m_Program, "tDiffuse" );
			if ( TexSlotDiffuseLocation != -1 )
			{
				SetInt( TexSlotDiffuseLocation, 0 );
			}

			int TexSlotNormalLocation = m_Device.GetUniformLocation( key.m_Program, "tNormal" );
			if ( TexSlotNormalLocation != -1 )
			{
				SetInt( TexSlotNormalLocation, 2 );
			}

			int TexSlotParameterLocation = m_Device.GetUniformLocation( key.m_Program, "tParameter" );
			if ( TexSlotParameterLocation != -1 )
			{
				SetInt( TexSlotParameterLocation, 1 );
			}

			key.m_ambientLightColorLocation = m_Device.GetUniformLocation( key.m_Program, "ambientLightColor" );
			key.m_diffuseLightColorLocation = m_Device.GetUniformLocation( key.m_Program, "diffuseLightColor" );
			key.m_diffuseLightDirectionLocation = m_Device.GetUniformLocation( key.m_Program, "diffuseLightDirection" );
			key.m_uObjToWorldLocation = m_Device.GetUniformLocation( key.m_Program, "uObjToWorld" );
			key.m_uWorldToClipLocation = m_Device.GetUniformLocation( key.m_Program, "uWorldToClip" );
			key.m_CameraPositionLocation = m_Device.GetUniformLocation( key.m_Program, "CameraPosition" );
			key.m_uBoneMatricesLocation = m_Device.GetUniformLocation( key.m_Program, "uBoneMatrices" );
			key.m_colorFactionLocation = m_Device.GetUniformLocation( key.m_Program, "colorFaction" );
			key.m_uColorLocation = m_Device.GetUniformLocation( key.m_Program, "uColor" );
			key.m_uColorAdditiveLocation = m_Device.GetUniformLocation( key.m_Program, "uColorAdditive" );
		}
		
		// Setup Textures
		m_Device.SetTexture( 0, instance.DiffuseMap );
		m_Device.SetTexture( 2, instance.NormalMap );
		m_Device.SetTexture( 1, instance.ParameterMap );

		if ( key.m_ambientLightColorLocation != -1 )
		{
			SetVec3Shadow( key.m_ambientLightColorLocation, instance.AmbientLightColor, ref key.ambientLightColorShadow );
		}

		if ( key.m_diffuseLightColorLocation != -1 )
		{
			SetVec3Shadow( key.m_diffuseLightColorLocation, instance.DiffuseLightColor, ref key.diffuseLightColorShadow );
		}

		if ( key.m_diffuseLightDirectionLocation != -1 )
		{
			SetVec3Shadow( key.m_diffuseLightDirectionLocation, instance.DiffuseLightDirection, ref key.diffuseLightDirectionShadow );
		}

		if ( key.m_uObjToWorldLocation != -1 )
		{
			SetMat4Shadow( key.m_uObjToWorldLocation, instance.ObjectToWorld, ref key.uObjToWorldShadow );
		}

		if ( key.m_uWorldToClipLocation != -1 )
		{
			SetMat4Shadow( key.m_uWorldToClipLocation, instance.WorldToClip, ref key.uWorldToClipShadow );
		}

		if ( key.m_CameraPositionLocation != -1 )
		{
			SetVec3Shadow( key.m_CameraPositionLocation, instance.CameraPosition, ref key.CameraPositionShadow );
		}

		if ( key.m_uBoneMatricesLocation != -1 )
		{
			SetFloatArray( key.m_uBoneMatricesLocation, instance.BoneMatrices );
		}

		if ( key.m_colorFactionLocation != -1 )
		{
			SetVec3Shadow( key.m_colorFactionLocation, instance.ColorFaction, ref key.colorFactionShadow );
		}

		if ( key.m_uColorLocation != -1 )
		{
			SetVec4Shadow( key.m_uColorLocation, instance.Color, ref key.uColorShadow );
		}

		if ( key.m_uColorAdditiveLocation != -1 )
		{
			SetVec4Shadow( key.m_uColorAdditiveLocation, instance.ColorAdditive, ref key.uColorAdditiveShadow );
		}

		return true;
	}

	private string VertexShaderCode
	{
		get
		{
			return
@"
attribute vec3 POSITION;
attribute vec2 TEXCOORD;

#if SKINNING == 4
	attribute vec4 BLENDINDICES;
	attribute vec3 BLENDWEIGHT;
#endif

#if VSNORMALMAPPING == 1
	attribute vec4 TANGENT;
#endif

attribute vec3 NORMAL;

varying vec3 vTexCoords;
varying vec3 vNormal;

#if VSNORMALMAPPING == 1
	varying vec3 vTangent;
	varying vec3 vBinormal;
#endif

varying vec3 vViewDirection;

uniform mat4 uObjToWorld;
uniform mat4 uWorldToClip;
uniform vec3 CameraPosition;

#if SKINNING != 0
uniform vec4 uBoneMatrices[70 * 3];
#endif

void main()
{
   #if SKINNING == 4
	   vec4 objPos = vec4 (POSITION, 1);
	   vec4 pos = vec4 (0,0,0,1);
	   int index = int(BLENDINDICES.x)*3;
	   vec4 joint1 = BLENDWEIGHT.x * uBoneMatrices[index+0];
	   vec4 joint2 = BLENDWEIGHT.x * uBoneMatrices[index+1];
	   vec4 joint3 = BLENDWEIGHT.x * uBoneMatrices[index+2];

	   index = int(BLENDINDICES.y)*3;
	   joint1 += BLENDWEIGHT.y * uBoneMatrices[index+0];
	   joint2 += BLENDWEIGHT.y * uBoneMatrices[index+1];
	   joint3 += BLENDWEIGHT.y * uBoneMatrices[index+2];

	   index = int(BLENDINDICES.z)*3;
	   joint1 += BLENDWEIGHT.z * uBoneMatrices[index+0];
	   joint2 += BLENDWEIGHT.z * uBoneMatrices[index+1];
	   joint3 += BLENDWEIGHT.z * uBoneMatrices[index+2];

	   index = int(BLENDINDICES.w)*3;
	   float weight = 1.0-BLENDWEIGHT.x-BLENDWEIGHT.y-BLENDWEIGHT.z;
	   joint1 += weight * uBoneMatrices[index+0];
	   joint2 += weight * uBoneMatrices[index+1];
	   joint3 += weight * uBoneMatrices[index+2];
	  
	   pos.x = dot (joint1, objPos);
	   pos.y = dot (joint2, objPos);
	   pos.z = dot (joint3, objPos);

	   vec3 normal = vec3 (dot (joint1.xyz, NORMAL), dot (joint2.xyz, NORMAL), dot (joint3.xyz, NORMAL));
   #else
	   vec4 pos =  vec4 (POSITION, 1);
	   vec3 normal = NORMAL;
   #endif

   pos =  uObjToWorld * pos;
   float worldY = pos.y;
   vViewDirection = normalize(CameraPosition - pos.xyz);
   pos = uWorldToClip * pos;
   vTexCoords = vec3(TEXCOORD, worldY);

   mat3 objToWorld3 = mat3( uObjToWorld[0].xyz, uObjToWorld[1].xyz, uObjToWorld[2].xyz);

   vNormal = objToWorld3 * normal;

#if VSNORMALMAPPING == 1
	vTangent = objToWorld3 * TANGENT.xyz;
	vBinormal = objToWorld3 * (cross (NORMAL, TANGENT.xyz) * TANGENT.w);
#endif

   gl_Position = pos;
} ";
		}
	}

	private string PixelShaderCode
	{
		get
		{
			return
@"precision mediump float;
varying highp vec3 vTexCoords;
varying highp vec3 vNormal;

#if PSNORMALMAPPING == 1
varying highp vec3 vTangent;
varying highp vec3 vBinormal;
#endif

varying highp vec3 vViewDirection;

uniform sampler2D tDiffuse;
uniform sampler2D tParameter;

#if PSNORMALMAPPING == 1
uniform sampler2D tNormal;
#endif

uniform vec3 ambientLightColor;
uniform vec3 diffuseLightColor;
uniform vec3 diffuseLightDirection;
uniform vec3 colorFaction;
uniform vec4 uColor;
uniform vec4 uColorAdditive;

void main()
{
	if (vTexCoords.z < 0.0)
		discard;

	vec4 color = texture2D(tDiffuse, vTexCoords.xy);

#if PSNORMALMAPPING == 1
	vec3 normal = texture2D(tNormal, vTexCoords.xy).xyz * 2.0 - 1.0;
	normal = normal.x * vTangent + normal.y * vBinormal + normal.z * vNormal;
	normal = normalize(normal);
#else
	vec3 normal = vNormal;
#endif

	vec3 lightColor = vec3(0.0, 0.0, 0.0);

	vec3 parameter = texture2D(tParameter, vTexCoords.xy).xyz;

#if PSFACTIONCOLOR
	color.xyz *= mix(vec3(1.0, 1.0, 1.0), colorFaction.xyz, parameter.z);
#endif

	// ambient
	lightColor += ambientLightColor;

	float diffuseIntensity = clamp(dot(diffuseLightDirection, normal), 0.0, 1.0);
	lightColor += diffuseIntensity * diffuseLightColor;

	//specular
	if (diffuseIntensity > 0.0)
	{
		float specularIntensity = 1.0;

		vec3 reflection = normalize(2.0 * diffuseIntensity * normal - diffuseLightDirection);
		float specularPower = 16.0;

		float specular = pow(clamp(dot(reflection, vViewDirection), 0.0, 1.0), specularPower) * parameter.x;

		lightColor += vec3(1.0, 1.0, 1.0) * specular;
	}

	vec4 colorOut = color;
	colorOut.rgb *= lightColor;
	colorOut.rgb += color.rgb * parameter.y;
	colorOut = uColor * colorOut + uColorAdditive;
	colorOut.xyz *= colorOut.w;

	gl_FragColor = colorOut;
}
";
		}
	}
	#endregion
}
