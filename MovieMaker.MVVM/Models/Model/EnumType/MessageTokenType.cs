namespace MovieMaker.Models.Model.EnumType
{
    /// <summary>
    /// Tokens of the messages that windows send each other.
    /// </summary>
    public enum MessageTokenType
    {
        MainWindowMin,
        Source_Minimize_Or_Restore
    }
}
