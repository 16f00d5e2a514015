/*
 * Button codes: most are distinct powers of two, None is zero and Y is negative.
 */
namespace SyraLin.Input
{
	public enum GamePadButton
	{
		X = 0x4000,
		A = 0x1000,
		Y = -32768,
		B = 0x2000,
		DPadUp = 1,
		DPadDown = 2,
		DPadLeft = 4,
		DPadRight = 8,
		Start = 16,
		Back = 32,
		None = 0,
		LeftThumb = 64,
		RightThumb = 128,
		LeftShoulder = 256,
		RightShoulder = 512
	}
}
