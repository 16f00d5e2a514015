/*
 * Distinguishes OpenGL ES 2.0 and 3.0 feature levels; ES2_0 is the default.
 */
namespace SyraLin.Display.OpenGLES2
{
    public enum FeatureLevel
    {
        ES2_0,
        ES3_0
    }
}
