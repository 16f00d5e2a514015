/*
 * Holds text and a flag telling whether that text was confirmed.
 */
namespace Magma.NUI.Events
{
    public struct TextEventData
    {
        public string Text;
        public bool TextConfirmed;
    }
}
