using ZenmeTix.Licensing;
using ZenmeTix.Volumetrics.Modernizer;
using ZenmeTix.Volumetrics.Modernizer.Models;
using ZenmeTix.Wpf;
using Newtonsoft.Json;
using Serilog;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf
{
    public class App : Application
    {
        public Serilog.Core.Logger Log { get; private set; }

        public string DefaultConfigFilePath { get; private set; }

        public string CustomConfigFilePath { get; private set; }

        public AppConfig CustomConfig { get; private set; }

        public string Version { get; set; }

        public static App CurrentApp { get; private set; }

        public App()
        {
            CurrentApp = this;

            #region Logger
            Log = new LoggerConfiguration().WriteTo.File(@"Logs/ConfigEditor/ConfigEditorLog.txt", outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", rollingInterval: RollingInterval.Day)
                                           .CreateLogger();
            #endregion

            #region Version

            Version = Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "VERSION NOT SET";

            #endregion

            ZenmeTixApp.UiConfig.Aliases.Book = "Zone";
            ZenmeTixApp.UiConfig.Aliases.Books = "Zones";
            ZenmeTixApp.UiConfig.Aliases.Portfolio = "Prospect";
            ZenmeTixApp.UiConfig.Aliases.Portfolios = "Prospects";

            #region ZenmeTixApp

            try
            {
                //Get ZenmeTixApp set up
                var app = new Volumetrics.App(
                            name: "CyleDex",
                            version: "v0.0.0",
                            license: ForeverLicense.Default);

                ZenmeTixApp.Initialize(app);
                ZenmeTixApp.FinishInitialization();

                DefaultConfigFilePath = app.DefaultConfigFilePath;
                CustomConfigFilePath = app.CustomConfigFilePath;
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }

            #endregion ZenmeTixApp

            if (File.Exists(CustomConfigFilePath) && Modernizer.Helpers.ShouldUpdate(CustomConfigFilePath, FileType.CustomConfig))
            {
                var fileModernizerExeFileName = "FileModernizer.exe";

                if (File.Exists(fileModernizerExeFileName))
                {
                    Process.Start(fileModernizerExeFileName);
                    Current.Shutdown();
                    return;
                }
                else
                {
                    MessageBox.Show($"Could not find {fileModernizerExeFileName}. Close and open Modernizer.exe manually.",
                                    "Error",
                                    MessageBoxButton.OK);
                    Current.Shutdown();
                    return;
                }
            }
            else if (File.Exists(CustomConfigFilePath))
            {
                CustomConfig = JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(CustomConfigFilePath));
            }
            else
            {
                CustomConfig = JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(DefaultConfigFilePath));
                CustomConfig.Version = this.Version;
            }

            Registrations.RegisterAllTypes();
            Splat.DependencyResolverMixins.RegisterConstant(Splat.Locator.CurrentMutable, new MainViewModel(), typeof(MainViewModel));
                
            ShutdownMode = ShutdownMode.OnMainWindowClose;

            InitializeComponent();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);

            System.Uri resourceLocater = new System.Uri("/ZenmeTix.Volumetrics.ConfigEditor.Wpf;component/app.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }

        private bool _contentLoaded;
    }
}
