using Frontend.View.Region;
using System.Linq;

namespace Frontend.View
{
    /// <summary>
    /// Used by visualization entities that occupie cells of the map in rooms, to update the cells the
    /// visualization entities are on. E.g. to update the cell pathfinding data.
    /// </summary>
    public interface ICellListener
    {
        /// <summary>
        /// Is called by the visualization entities whenever the position changed.
        /// </summary>
        /// <param name="_cell">The <c>Cell</c> the visualization entity has been <b>added</b> to in it's
        /// new position.</param>
        void CellAdded(Cell _cell);

        /// <summary>
        /// Is called by the visualization entities whenever the position changed.
        /// </summary>
        /// <param name="_cell">The <c>Cell</c> the visualization entity has been <b>removed</b> from in it's
        /// old position.</param>
        void CellRemoved(Cell _cell);

        /// <summary>
        /// Is called by the visualization entities whenever the position changed.
        /// </summary>
        /// <param name="_cell">The <c>Cell</c> the visualization entity has changed it's owner.</param>
        void CellOwnerChanged(Cell _cell);
    }
}
