using Microsoft.Extensions.DependencyInjection;
using MovieMaker.Communication;
using MovieMaker.Config;
using MovieMaker.Config.ITF;
using MovieMaker.DependencyInjection;
using MovieMaker.ExportModule;
using MovieMaker.GAService;
using MovieMaker.GAService.ITF;
using MovieMaker.Infrastructure;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.ProjectManagementModel;
using MovieMaker.Models.OperationFlow;
using MovieMaker.Permission;
using MovieMaker.RegistModule.Impl;
using MovieMaker.UICommon;
using MovieMaker.UICommon.Dialog;
using MovieMaker.UICommon.ITF;
using MovieMaker.UICommon.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace MovieMaker.App
{
    /// <summary>
    /// The start, with the arguments [duration hh:mm:ss.fff] [media file ...]. It registers the
    /// services, makes a new project of the media files, opens the export window and, when the
    /// export is done, the success prompt.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The length of the engine stand-in's timeline.
        /// </summary>
        private const string DefaultDuration = "00:01:15.000";

        [STAThread]
        public static void Main(string[] args)
        {
            var application = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            var services = new ServiceCollection()
                .AddSingleton<ILog, TraceLog>()
                .AddSingleton<IDialogService, DialogService>()
                .AddSingleton<IShowModalBox, ShowModalBox>()
                .AddSingleton<IUserConfig, UserConfig>()
                .AddSingleton<IProjectManager, ProjectManager>()
                .AddSingleton<IFileOpration, FileOpration>()
                .AddSingleton<IGAService, LoggingGAService>()
                .AddSingleton<IRegister, RegisterService>()
                .BuildServiceProvider();
            application.SetServiceProvider(services);

            var duration = args.FirstOrDefault(arg => TimeSpan.TryParse(arg, CultureInfo.InvariantCulture, out _)) ?? DefaultDuration;
            var clips = args.Where(arg => arg != duration).Select(path => new AddClipContent
            {
                RawModel = new MaterialModel { SourceFileAddress = path, IsNotFound = !File.Exists(path) }
            });
            services.GetService<IProjectManager>().CurrentProject = new ProjectManagementModel
            {
                _OperationLogs = new List<OperationLog> { new OperationLog { _videos = clips.ToList() } }
            };

            var exportWindow = new ExprotFromWPF(EPort.PC, duration);
            exportWindow.ShowDialog();
            if (exportWindow.Result == true)
            {
                new Export_promptForm(exportWindow.ViewModel.ExportFullName).ShowDialog();
            }
        }
    }
}
