/*
 * Four directions whose ordinals run Up 0, Down 1, Left 2, Right 3.
 */
namespace Frontend
{
	public enum EDirection
	{
		Up, 
		Down, 
		Left, 
		Right
	}
}
