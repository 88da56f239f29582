/*
 * Pairs a display title with a string value, both freely settable and unvalidated.
 */
namespace MovieMaker.ExportModule.Model
{
    public class FameRateConfig
    {
        public string Title { get; set; }
        public string Value { get; set; }
    }
}
