namespace GameStateServer
{
	/// <summary>
	/// CommandResult codes of the game state service (the Int32 in front of each reply). Ok is
	/// ESimulationErrorCode.Success; the DB codes sit below the simulation codes.
	/// </summary>
	public enum ECommandResult
	{
		CommandResult_Ok = 0,
		CommandResult_DB_NoDataFound = -100
	}
}
