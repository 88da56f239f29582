using MovieMaker.UICommon.Infrastructure;
using System;

namespace MovieMaker.UICommon.ITF
{
    public interface IShowModalBox
    {
        /// <summary>
        /// Shows the window and returns at once; the callback gets Result == true when it closes.
        /// </summary>
        void ShowModalBoxAsync(IModalWindow window, Action<bool> onClosed);
    }
}
