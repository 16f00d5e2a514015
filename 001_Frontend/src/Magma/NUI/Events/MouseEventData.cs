/*
 * Holds an index and X and Y integer coordinates in one struct.
 */
namespace Magma.NUI.Events
{
    #region MouseEventData
    public struct MouseEventData
    {
        public int Index;
        public int X;
        public int Y;
    }
    #endregion
}
