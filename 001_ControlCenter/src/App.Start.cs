using ControlCenter.Helper;
using ControlCenter.Helper.Discovery;
using ControlCenter.Localization;
using ControlCenter.ViewModels;
using ControlCenter.Views;
using Obvoto.BaseClasses.Localization;
using Microsoft.Win32;
using Sentry;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace ControlCenter
{
    /// <summary>
    /// The start of the program (App.xaml's Startup and Exit): the settings, the string tables,
    /// Sentry, analytics, the main view model with discovery, the websocket API and the pipe
    /// control, and the main window.
    /// </summary>
    public partial class App
    {
        private const string SingleInstanceMutexName = "Obvoto.ControlCenter.SingleInstance";

        private static Mutex singleInstanceMutex;
        private static IDisposable sentry;

        public MainViewModel MainViewModel { get; private set; }

        private void OnStartup(object sender, StartupEventArgs e)
        {
            singleInstanceMutex = new Mutex(true, SingleInstanceMutexName, out bool isFirstInstance);
            if (!AppSettings.Initialize())
            {
                TraceLine(TraceLevel.Error, "The settings folder could not be created");
            }
            AddStringTables();

            if (!isFirstInstance)
            {
                MessageBox.Show(Loc.GetString("Program_ApplicationAlreadyRunningText"), Loc.GetString("Program_ApplicationAlreadyRunningTitle"), MessageBoxButton.OK, MessageBoxImage.Information);
                Shutdown();
                return;
            }

            sentry = InitializeSentry();
            TraceLine(TraceLevel.Info, "Start " + Assembly.GetExecutingAssembly().GetName().Version);
            Analytics.Instance.StartSession();

            MainViewModel = new MainViewModel(new DeviceDiscoveryService());
            MainViewModel.CloseRequested += () => Dispatcher.BeginInvoke(new Action(Shutdown));
            MainViewModel.OnCheckForUpdates += (includeBeta, manualUpdate, showUpToDateMessage, showUpdateDialog, mandatoryAndBetaOnly) =>
                Dispatcher.Invoke(() => MainViewModel.RunUpdateCheck(includeBeta, manualUpdate, showUpToDateMessage, showUpdateDialog, mandatoryAndBetaOnly));
            MainWindow = new MainWindow(MainViewModel);
            MainWindow.Show();
            _ = MainViewModel.StartAsync();
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
        }

        /// <summary>
        /// With the setting on, the lights go off when the computer goes to sleep.
        /// </summary>
        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Suspend && AppSettings.Application_SwitchOffAccessoriesOnSuspend)
            {
                MainViewModel.SwitchAllLightsAsync(false, Configuration.Origin.UI).Wait(TimeSpan.FromSeconds(5));
            }
        }

        private void OnExit(object sender, ExitEventArgs e)
        {
            if (MainViewModel != null)
            {
                SystemEvents.PowerModeChanged -= OnPowerModeChanged;
                // Off the UI thread: their awaits would wait for the blocked dispatcher.
                System.Threading.Tasks.Task.Run(() => MainViewModel.StopAsync()).Wait(TimeSpan.FromSeconds(5));
                System.Threading.Tasks.Task.Run(() => Analytics.Instance.EndSessionAsync()).Wait(TimeSpan.FromSeconds(5));
                AppSettings.Release();
            }
            sentry?.Dispose();
            singleInstanceMutex?.Dispose();
        }

        /// <summary>
        /// Gives Loc the program's string tables, under the language names of the settings, and
        /// switches to the language of the settings. English is the fallback of every key.
        /// </summary>
        public static void AddStringTables()
        {
            Loc.AddLocalizationManager(CreateStringTables());
            Loc.SetLanguage(AppSettings.Application_Language);
        }

        public static LocalizationManager CreateStringTables()
        {
            var manager = new LocalizationManager(false);
            manager.AddLanguage("English", Strings_English.ResourceManager);
            manager.AddLanguage("Chinese", Strings_Chinese.ResourceManager);
            manager.AddLanguage("Chinese (Simplified)", Strings_Chinese.ResourceManager);
            manager.AddLanguage("Danish", Strings_Danish.ResourceManager);
            manager.AddLanguage("Dutch", Strings_Dutch.ResourceManager);
            manager.AddLanguage("French", Strings_French.ResourceManager);
            manager.AddLanguage("German", Strings_German.ResourceManager);
            manager.AddLanguage("Italian", Strings_Italian.ResourceManager);
            manager.AddLanguage("Japanese", Strings_Japanese.ResourceManager);
            manager.AddLanguage("Korean", Strings_Korean.ResourceManager);
            manager.AddLanguage("Portuguese (Brazil)", Strings_Portuguese_Brazil.ResourceManager);
            manager.AddLanguage("Portuguese (Portugal)", Strings_Portuguese_Portugal.ResourceManager);
            manager.AddLanguage("Russian", Strings_Russian.ResourceManager);
            manager.AddLanguage("Spanish", Strings_Spanish.ResourceManager);
            manager.SetFallbackLanguage("English");
            return manager;
        }

        /// <summary>
        /// Crash reports go to the DSN in the environment variable SENTRY_DSN; the repository holds
        /// none, and without it Sentry stays off.
        /// </summary>
        private static IDisposable InitializeSentry()
        {
            return SentrySdk.Init(options =>
            {
                options.Dsn = Environment.GetEnvironmentVariable("SENTRY_DSN") ?? "";
                options.CacheDirectoryPath = AppSettings.SentryCacheFolder;
                options.Release = "controlcenter@" + Assembly.GetExecutingAssembly().GetName().Version;
                options.AutoSessionTracking = true;
            });
        }
    }
}
