namespace Frontend
{
    /// <summary>
    /// Texts the client shows in place of a value.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Shown where no valid value has been entered yet; it parses as no number.
        /// </summary>
        public const string TextInvalidValue = "-";
    }
}
