namespace MessengerFrontend
{
    /// <summary>
    /// Contents ShowTooltipGeneral lays out besides plain text: a player's rank.
    /// </summary>
    public class PlayerTooltipContent
    {
        public string Rank;
    }

    /// <summary>
    /// A channel: whether it is open to beginners ("0": no) and the rank it asks for.
    /// </summary>
    public class ChannelTooltipContent
    {
        public string LevelBeginner;
        public string ContentRank;
    }

    /// <summary>
    /// A system mail: its text and the time it was sent, both formatted for display.
    /// </summary>
    public class SysmailContent
    {
        public string Message;
        public string MessageTime;
    }

    /// <summary>
    /// A point in time, in the local and in the server's time zone.
    /// </summary>
    public class TimeContent
    {
        public string Date_local;
        public string Date_server;
    }
}
