namespace MovieMaker.GAService.Models.Export
{
    public class ExportsettingClick : BehaviorBase
    {
        public ExportsettingClick() : base("Export")
        {
        }
    }

    public class Trimaudiotovideolength : BehaviorBase
    {
        public Trimaudiotovideolength() : base("Export")
        {
        }
    }
}
