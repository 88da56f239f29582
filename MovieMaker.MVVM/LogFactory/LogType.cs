namespace MovieMaker.LogFactory
{
    /// <summary>
    /// INFO and ERROR are the other spellings of Infomation and Error.
    /// </summary>
    public enum LogType
    {
        Debug,
        Infomation,
        Warn,
        Error,
        Fatal,
        Exception,
        INFO = Infomation,
        ERROR = Error
    }
}
