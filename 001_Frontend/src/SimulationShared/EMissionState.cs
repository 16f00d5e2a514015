namespace SimulationShared
{
	public enum EMissionState
	{
    /// <summary>
    /// None is zero, so a state left at its default means no valid mission.
    /// </summary>
    None, //Not a valid or running mission yet.
    Running,
    Completed,
    Missed,
    Collected,
	}
}
