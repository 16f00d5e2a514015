namespace GameState
{
    /// <summary>
    /// This interface declares all additional methods and properties for the 
    /// manipulation of <see cref="IBase"/> server entities. It is only implemented by the client.
    /// The server manipulates its state during simulation upgrades.
    /// </summary>
    public interface IBaseChangeable : IBase
    {

        /// <summary>
        /// Sets the <c>IsRespawned</c> property.
        /// </summary>
        new bool IsRespawned { set; }

        /// <summary>
        /// Adds the missing buildings to the server entity to make up for the building constructed
        /// after the last server update.
        /// </summary>
        IBuildingChangeable AddBuildings(int index);


        /// <summary>
        /// Removes buildings from the server entity.
        /// </summary>
        /// <param name="index">The key of the building to remove.</param>
        void RemoveBuildings(int index);
    }
}
