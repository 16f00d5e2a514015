/*
 * Lists three propagation modes: Tunnel, Bubble, and both together.
 */
namespace Magma.NUI.Events
{

    public enum EventPropagation
    {
        Tunnel,
        Bubble,
        Both
    }
}
