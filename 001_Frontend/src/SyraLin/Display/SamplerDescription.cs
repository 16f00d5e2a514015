/*
 * Plain sampler settings. CreateDefault gives trilinear filtering, clamped addressing on all three
 * axes, no mip bias, anisotropy up to 16 and an unbounded LOD range.
 */
namespace SyraLin.Display
{
	public struct SamplerDescription
	{
		public Filter Filter;
		public AddressMode AddressU;
		public AddressMode AddressV;
		public AddressMode AddressW;
		public float MipLODBias;
		public int MaxAnisotropy;
		public float MinLOD;
		public float MaxLOD;

		public static SamplerDescription CreateDefault()
		{
			// Every field is assigned below, so none keeps its zero default.
			SamplerDescription desc = new SamplerDescription();
			desc.Filter = Filter.MinMagMipLinear;
			desc.AddressU = AddressMode.Clamp;
			desc.AddressV = AddressMode.Clamp;
			desc.AddressW = AddressMode.Clamp;
			desc.MinLOD = float.MinValue;
			desc.MaxLOD = float.MaxValue;
			desc.MaxAnisotropy = 16;
			desc.MipLODBias = 0.0f;

			return desc;
		}
	}
}
