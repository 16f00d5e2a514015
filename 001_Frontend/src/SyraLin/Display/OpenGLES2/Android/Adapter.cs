/*
 * Android OpenGL ES 2 adapter; CreateDevice returns a new Device on every call.
 */
namespace SyraLin.Display.OpenGLES2.Android
{
	internal class Adapter : IAdapter
	{
		public IDevice CreateDevice()
		{
			return new Device();
		}
	}
}
