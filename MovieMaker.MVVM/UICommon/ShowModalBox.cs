using MovieMaker.UICommon.Infrastructure;
using MovieMaker.UICommon.ITF;
using System;

namespace MovieMaker.UICommon
{
    public class ShowModalBox : IShowModalBox
    {
        public void ShowModalBoxAsync(IModalWindow window, Action<bool> onClosed)
        {
            window.Closed += (sender, e) => onClosed(window.Result == true);
            window.Show();
        }
    }
}
