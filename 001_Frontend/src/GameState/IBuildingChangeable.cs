namespace GameState
{
    /// <summary>
    /// Adds manipulation access to the IBuilding interface. It is introduced to handle the conception
    /// of client and server states.
    /// </summary>
    public interface IBuildingChangeable : IBuilding, SyraLin.Network.ISync
    {
        /// <summary>
        /// Setters the client uses to apply local building changes before the next server update.
        /// Keep UpgradeLevel and BuildStartStep consistent: level 0 with a nonzero BuildStartStep
        /// means construction is running.
        /// </summary>
        new long Id { set; }
        new int Coord { set; }
        new short UpgradeLevel { set; }
        new int MDBuildingId { set; }
        new double HitpointRatio { set; }
        new long BuildStartStep { set; }
        new double ResourceAmount { set; }
        new long ResourceStep { set; }
        new bool SparklingNew { set; }
        new bool IsConstructionRunning { set; }
        new bool IsNewCreatedNotification { set; }
    }
}
