/*
 * Pairs an integer index with a node name in one value type.
 */
namespace Magma.NUI.Events
{
    public struct ChoiceEventData
    {
        public int Index;
        public string NodeName;
    }
}
