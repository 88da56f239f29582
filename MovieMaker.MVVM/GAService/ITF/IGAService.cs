using MovieMaker.GAService.Models;

namespace MovieMaker.GAService.ITF
{
    /// <summary>
    /// Records what the user does, for usage analytics.
    /// </summary>
    public interface IGAService
    {
        void RecordBehavior(BehaviorBase behavior);
    }
}
