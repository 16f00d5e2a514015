namespace Frontend
{
    /// <summary>
    /// Element type of Application's debug box list; the list is kept but nothing fills it.
    /// </summary>
    public class DummyBox
    {
    }
}
