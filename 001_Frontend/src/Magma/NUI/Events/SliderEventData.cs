/*
 * Wraps one integer value in a struct.
 */
namespace Magma.NUI.Events
{
    public struct SliderEventData
    {
        public int Value;
    }
}
