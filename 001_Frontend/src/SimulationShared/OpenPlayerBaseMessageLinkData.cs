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

    /// <summary>
    /// Link content in field order: base id, player name (may hold the escaped delimiter), HQ level.
    /// </summary>
    public OpenPlayerBaseMessageLinkData(string[] _data)
      : base(EMessageLinkType.OpenPlayerBase)
    {
      PlayerBaseId = long.Parse(_data[0]);
      PlayerName = ReplaceEscapedDelimiter(_data[1]);
      PlayerHQLevel = byte.Parse(_data[2]);
    }
  }
}
