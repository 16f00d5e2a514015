// Stand-in for the FMOD result codes (fmod.cs RESULT): only the codes the stand-in device and libfmod.so (native/fmod.c) answer.
namespace FMOD
{
	public enum RESULT
	{
		OK = 0,
		ERR_INVALID_HANDLE = 1,
		ERR_INVALID_PARAM = 2,
		ERR_EVENT_NOTFOUND = 3,
		ERR_FORMAT = 4,
	}
}
