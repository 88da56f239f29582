using Microsoft.Extensions.DependencyInjection;
using System;
using System.Windows;

namespace MovieMaker.DependencyInjection
{
    /// <summary>
    /// Gives every part of the editor the services that the start registered on the application.
    /// </summary>
    public static class ApplicationExtensions
    {
        public static void SetServiceProvider(this Application application, IServiceProvider serviceProvider)
        {
            application.Properties[typeof(IServiceProvider)] = serviceProvider;
        }

        /// <summary>
        /// Null when the service is not registered.
        /// </summary>
        public static T GetService<T>(this Application application)
        {
            return ((IServiceProvider)application.Properties[typeof(IServiceProvider)]).GetService<T>();
        }
    }
}
