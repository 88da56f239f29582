namespace MovieMaker.Config.ITF
{
    /// <summary>
    /// The user's settings, kept between runs.
    /// </summary>
    public interface IUserConfig
    {
        /// <summary>
        /// The default of T when the key was never set.
        /// </summary>
        T Get<T>(string key);

        void Set(string key, object value);
    }
}
