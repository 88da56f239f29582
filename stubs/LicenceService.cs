// Stand-in for the licence service and its server, which can't be had here. The server refuses
// every key, so this copy is never registered: no key, argument or setting changes that.
using MovieMaker.DependencyInjection;
using MovieMaker.Models.Base;
using MovieMaker.Permission;
using MovieMaker.UICommon.Dialog;
using System.Windows;
using System.Windows.Input;

namespace MovieMaker.RegistModule.Impl
{
    public class RegisterService : IRegister
    {
        public bool IsRegister(out RegisterResponseEntity response)
        {
            response = new RegisterResponseEntity();
            return false;
        }
    }

    public static class LimitRuleDialogService
    {
        /// <summary>
        /// Stands for the licence-key dialog: the server refuses, and the user is told so.
        /// </summary>
        public static ICommand EnterLicenseKeyCommand { get; } = new CommandBase(upgradeAction =>
            Application.Current.GetService<IDialogService>().ShowMessageDialog(new DialogOptions
            {
                DialogTitle = "Licence",
                Buttons = ButtonType.Ok,
                DialogMessage = $"The licence server refused the registration ({upgradeAction})."
            }));
    }
}
