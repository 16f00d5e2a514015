/*
 * Callback type that receives an EventProperties struct, passed by value as a copy.
 */
namespace Magma.NUI.Events
{
    public delegate void NuiEventHandler(EventProperties eventProperties);
}
