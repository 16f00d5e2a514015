using SyraLin.Math;

namespace Frontend.View
{
    /// <summary>
    /// For things that have a position in the world. This interface is needed when different
    /// objects, living in different <see cref="Room">Room's</see>, have to interact with eachother.
    /// </summary>
    public interface IPositionWorld
    {
        /// <summary>
        /// The position in the world- not the position of the cell... 
        /// </summary>
        Vector3 PositionWorld { get; }

        /// <summary>
        /// Raised when PositionWorld changes, so that objects in other rooms can follow it.
        /// </summary>
        event Changed PositionWorldChanged;
    }
}
