// Stand-in for the lz4net package (namespace LZ4n), which is not served: the one call the game makes,
// LZ4Codec.Decode32, handed on to K4os.Compression.LZ4.
using System;
using LZ4Codec_K4os = K4os.Compression.LZ4.LZ4Codec;

namespace LZ4n
{
	public static class LZ4Codec
	{
		/// <summary>Decodes an LZ4 block of inputLength bytes at inputOffset into a new array of outputLength bytes.</summary>
		public static byte[] Decode32(byte[] input, int inputOffset, int inputLength, int outputLength)
		{
			byte[] output = new byte[outputLength];
			int decoded = LZ4Codec_K4os.Decode(input, inputOffset, inputLength, output, 0, outputLength);
			if (decoded != outputLength)
				throw new ArgumentException("LZ4 block is corrupt");
			return output;
		}
	}
}
