namespace MovieMaker.GAService.Models.Register
{
    public class RegisterExportBannerUpgrade : BehaviorBase
    {
        public RegisterExportBannerUpgrade() : base("Register")
        {
        }
    }
}
