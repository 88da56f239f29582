using System;

namespace MovieMaker.UICommon.Infrastructure
{
    /// <summary>
    /// A window shown without blocking, whose Result is read once it has closed.
    /// </summary>
    public interface IModalWindow
    {
        bool? Result { get; }

        event EventHandler Closed;

        void Show();
    }
}
