namespace SimulationShared
{
  /// <summary>
  /// Carries what is needed to open a player's base from a message link.
  /// </summary>
  public class OpenPlayerBaseMessageLinkData : MessageLinkData
  {
    public long PlayerBaseId;
    public string PlayerName;
    public byte PlayerHQLevel;
  }
}
