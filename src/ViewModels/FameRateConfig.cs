/*
 * Plain data holder pairing a display Title with a string Value.
 */
namespace MovieMaker.ExportModule.ViewModels
{
    public class FameRateConfig
    {
        public string Title { get; set; }

        public string Value { get; set; }
    }
}
