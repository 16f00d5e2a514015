/*
 * Change-notification delegates that take zero to three parameters and return nothing.
 */
namespace Frontend
{
	public delegate void Changed();
	public delegate void Changed<T>(T _param);
	public delegate void Changed<T, S>(T _param1, S _param2);
	public delegate void Changed<T, S, R>(T _param1, S _param2, R _param3);
}
