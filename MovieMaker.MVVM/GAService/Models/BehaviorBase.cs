namespace MovieMaker.GAService.Models
{
    /// <summary>
    /// A user action to record: its category and, by the event's type name, the action.
    /// </summary>
    public abstract class BehaviorBase
    {
        protected BehaviorBase(string category)
        {
            Category = category;
        }

        public string Category { get; }

        public string Action => GetType().Name;
    }
}
