using Microsoft.Extensions.DependencyInjection;
using MovieMaker.DependencyInjection;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Themes;
using System;
using System.Windows;

namespace MovieMaker.MVVM
{
    /// <summary>
    /// A themed window that builds its own view model: when VMType is set, DataContext becomes an
    /// instance of it whose constructor arguments come from the application's services.
    /// </summary>
    public class MetroView : MetroWindow
    {
        protected ILog m_logger;

        public MetroView()
        {
            m_logger = Application.Current.GetService<ILog>();
            if (VMType != null)
            {
                DataContext = ActivatorUtilities.CreateInstance(Application.Current.GetService<IServiceProvider>(), VMType);
            }
        }

        protected virtual Type VMType => null;
    }
}
