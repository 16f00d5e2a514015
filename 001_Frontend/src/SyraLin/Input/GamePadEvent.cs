/*
 * Gamepad button transition, Down or Up, with Down as the default.
 */
namespace SyraLin.Input
{
    public enum GamePadEvent
    {
        Down,
        Up
    }


}
