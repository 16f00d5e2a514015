/*
 * Delegate taking one input Event; inside this namespace it hides System.EventHandler.
 */
namespace SyraLin.Input
{
    public delegate void EventHandler(Event e);
}
