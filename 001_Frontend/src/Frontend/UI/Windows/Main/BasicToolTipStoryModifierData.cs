/*
 * Payload for a story-modifier tooltip: base text, a modified flag and the modified text.
 */
namespace Frontend.UI.Windows.Main

{
    public struct BasicToolTipStoryModifierData
    {
        public string Description;
        public bool IsTargetModified;
        public string ModifiedDescription;
    }

}
