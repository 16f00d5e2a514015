/*
 * Byte-backed tooltip kind. None is 0 and the default, and HugeDescription is 5.
 */
namespace Frontend.UI.Windows.Main
{
    public enum EBasicToolTipType : byte
    {
        None,
        Description,
        IconList,
        Resource,
        StoryModifier,
        HugeDescription
    }
}
