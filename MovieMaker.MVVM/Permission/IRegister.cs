namespace MovieMaker.Permission
{
    /// <summary>
    /// The licence state of this copy.
    /// </summary>
    public interface IRegister
    {
        /// <summary>
        /// True when this copy is registered; the response is the licence server's answer.
        /// </summary>
        bool IsRegister(out RegisterResponseEntity response);
    }

    /// <summary>
    /// The licence server's answer to a registration check.
    /// </summary>
    public class RegisterResponseEntity
    {
    }

    /// <summary>
    /// Where the user asked to upgrade from.
    /// </summary>
    public enum LimitUpgradeAction
    {
        ExportSceneBtn
    }
}
