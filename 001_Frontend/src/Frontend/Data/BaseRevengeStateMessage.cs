namespace Frontend.Data
{
    /// <summary>
    /// A base's revenge state; the reason is what DataManager.SetSelectedBaseState keeps.
    /// </summary>
    public class BaseRevengeStateMessage
    {
        public enum EBaseRevengeReason
        {
            UnderAttack
        }
    }
}
