/*
 * Key event kinds Down, Up and Press; Down is the default value.
 */
namespace SyraLin.Input
{

    public enum KeyboardEvent
    {
        Down,
        Up,
        Press
    }
}
