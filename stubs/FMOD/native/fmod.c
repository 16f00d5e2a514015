/* Stand-in for the low-level FMOD runtime (libfmod.so): the four calls of FMOD.System in 001_Frontend/src/FMOD/fmodex-wrapper.cs.
   There is no audio output: the mixer is a suspended flag, 3D settings are the runtime's defaults. Results as FMOD.RESULT in stubs/FMOD/RESULT.cs. */
enum { FMOD_OK = 0, FMOD_ERR_INVALID_HANDLE = 1 };

static int mixer_suspended;

int FMOD_System_Release(void *system) { if (!system) return FMOD_ERR_INVALID_HANDLE; mixer_suspended = 0; return FMOD_OK; }
int FMOD_System_MixerSuspend(void *system) { if (!system) return FMOD_ERR_INVALID_HANDLE; mixer_suspended = 1; return FMOD_OK; }
int FMOD_System_MixerResume(void *system) { if (!system) return FMOD_ERR_INVALID_HANDLE; mixer_suspended = 0; return FMOD_OK; }
int FMOD_System_Get3DSettings(void *system, float *dopplerscale, float *distancefactor, float *rolloffscale)
{
	if (!system) return FMOD_ERR_INVALID_HANDLE;
	*dopplerscale = 1.0f; *distancefactor = 1.0f; *rolloffscale = 1.0f;
	return FMOD_OK;
}
