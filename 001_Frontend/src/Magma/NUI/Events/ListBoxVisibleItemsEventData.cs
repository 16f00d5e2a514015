/*
 * Describes a run of items by start index and count.
 */
namespace Magma.NUI.Events
{
    public struct ListBoxVisibleItemsEventData
    {
        public int StartIndex;
        public int Count;
    }
}
