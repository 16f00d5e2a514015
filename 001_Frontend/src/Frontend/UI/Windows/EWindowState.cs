/*
 * Window lifecycle states: None = 0, then Opening, Opened, Closing and Closed.
 */
namespace Frontend.UI.Windows
{
    public enum EWindowState
    {
        None,
        Opening,
        Opened,
        Closing,
        Closed,
    }
}
