// Stand-in for the editor's analytics service, which can't be had here: each user action it is
// given goes to the log instead of being sent.
using MovieMaker.GAService.ITF;
using MovieMaker.GAService.Models;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;

namespace MovieMaker.GAService
{
    public class LoggingGAService : IGAService
    {
        private readonly ILog _logger;

        public LoggingGAService(ILog logger)
        {
            _logger = logger;
        }

        public void RecordBehavior(BehaviorBase behavior)
        {
            _logger.Log(LogType.Infomation, $"behavior {behavior.Category}/{behavior.Action}");
        }
    }
}
