/*
 * Value record of an index, X and Y coordinates, and a string tag.
 */
namespace Magma.NUI.Events
{
    public struct ButtonEventData
    {
        public int Index;
        public int X;
        public int Y;
        public string Tag;
    }
}
