/*
 * Sets up the application object. The constructor publishes itself through the static CurrentApp,
 * reads the version from the entry assembly, creates the shared ModernizerApp, and registers the
 * view and one MainViewModel instance with Splat before it loads the XAML. At startup, each
 * argument that names an existing file becomes a row in ModernizerApp.Files.
 */
using System;
using System.Reflection;
using System.Windows;
using Splat;

namespace ZenmeTix.Volumetrics.Modernizer.Wpf
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public string Version { get; set; }
        public ModernizerApp ModernizerApp { get; private set; }

        public static App CurrentApp { get; private set; }

        public App()
        {
            string[] args = Environment.GetCommandLineArgs();

            CurrentApp = this;
            // If the entry assembly has no informational version attribute, a fixed text is used
            // instead; this value becomes NewVersion on custom settings rows.
            Version = Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "VERSION NOT SET";
            ModernizerApp = new ModernizerApp();
            Registrations.RegisterAllTypes();
            Splat.Locator.CurrentMutable.RegisterConstant(
                new MainViewModel(),
                typeof(MainViewModel));

            this.ShutdownMode = ShutdownMode.OnMainWindowClose;
            this.InitializeComponent();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Arguments that do not name an existing file are ignored without a message.
            foreach (var filePath in e.Args)
            {
                if (System.IO.File.Exists(filePath.ToString()))
                {
                    ModernizerApp.Files.Add(Files.GetFileData(filePath.ToString()));
                }
            }

            base.OnStartup(e);
        }
    }
}
