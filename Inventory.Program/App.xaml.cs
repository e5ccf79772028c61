/*
 * Starts the inventory program as a single instance, prepares user data, loads persisted state in
 * the background and handles any exception that reaches the dispatcher. A named mutex taken in the
 * constructor blocks a second copy. The startup handler then copies old data, sets up user data if
 * none exists and starts LoadTask. When loading ends, a continuation on the UI thread merges the
 * colourful style dictionary unless high-contrast colours are chosen, and keeps it in step with
 * later option changes. Unhandled UI exceptions are logged, shown in an error window and end the
 * process with exit code 1.
 */
using NLog;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Inventory.Program.Extensions;
using Inventory.Program.Utility;

namespace Inventory.Program
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public sealed partial class App : IDisposable
    {
        private Mutex _oneAppMutex;

        public App()
        {            
            // The Local\ prefix scopes the name to the current session, so instances running in
            // other user sessions do not block each other.
            _oneAppMutex = new Mutex(false, @"Local\TalvilinInventoryManager");

            // Only allow one instance to run
            if (!_oneAppMutex.WaitOne(0, false))
            {
                // A zero timeout makes WaitOne return at once; if another instance already owns
                // the mutex, this one says so and asks to shut down.
                MessageBox.Show("Already running");
                Current.Shutdown();
            }                             
        }

        public Task LoadTask { get; private set; }

        public void Dispose()
        {
            if (_oneAppMutex != null)
            {
                _oneAppMutex.Dispose();
                _oneAppMutex = null;
            }
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            _logger.Error(e.Exception);

            // The path of the file target named "f" is rendered for an error event, so the error
            // window can tell the user where the log went; without such a target it shows
            // "Unknown".
            var fileTarget = LogManager.Configuration.FindTargetByName("f") as NLog.Targets.FileTarget;
            string logFileName;
            if (fileTarget == null)
            {
                logFileName = "Unknown";
            }
            else
            {
                var eventInfo = new LogEventInfo {Exception = e.Exception, Level = LogLevel.Error, TimeStamp = DateTime.Now};
                logFileName = fileTarget.FileName.Render(eventInfo);
            }

            // The main window is hidden first, so only the modal error window stays visible.
            MainWindow?.Hide();

            var window = new ErrorWindow(logFileName, e.Exception);
            window.ShowDialog();

            (MainWindow as MainWindow)?.Close(true);

            // Marking the exception handled and exiting with code 1 ends the process as soon as
            // the error window closes, so WPF's default crash handling never runs.
            e.Handled = true;
            Environment.Exit(1);
        }

        private ResourceDictionary _flashyStyles;
        /// <summary>
        /// True while _flashyStyles is merged into the application resources; the options handler
        /// reads it so the dictionary is added or removed only when the setting actually changes.
        /// </summary>
        private bool _loadedFlashyStyles;

        private void LoadFlashyStyles()
        {
            _loadedFlashyStyles = true;
            // The dictionary is built on first use and reused on every later load.
            if (_flashyStyles == null)
            {
                var uri = new Uri("/FlashyStyles.xaml", UriKind.Relative);
                _flashyStyles = new ResourceDictionary { Source = uri };
            }

            Current.Resources.MergedDictionaries.Add(_flashyStyles);
        }

        private void UnloadFlashyStyles()
        {
            _loadedFlashyStyles = false;
            if (_flashyStyles != null)
            {
                Current.Resources.MergedDictionaries.Remove(_flashyStyles);
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // While old data is copied, closing a window does not end the application; the usual
            // mode is restored right after.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            StartupHelper.CopyOldData();
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            if (!StartupHelper.UserDataExists)
            {
                StartupHelper.UserDataSetup();
            }
            
            // The formats and the shipped templates are found relative to the program's folder,
            // whichever folder it was started from.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // Loading runs on the thread pool so the UI stays responsive; LoadTask is public so
            // other code can wait for it.
            LoadTask = Task.Factory.StartNew(() => PersistenceContainer.LoadForSingleUser());
            // WPF only merges resources on the UI thread.
            LoadTask.ContinueWith(x =>
            {
                // A failed load is rethrown on the dispatcher, so the error window shows and logs
                // its cause.
                if (x.IsFaulted)
                {
                    Dispatcher.BeginInvoke(new Action(() => x.GetAwaiter().GetResult()));
                    return;
                }
                // With high contrast the default styles are kept; otherwise the colourful
                // dictionary is merged.
                if (!PersistenceContainer.Options.UseHighContrastColors())
                {
                    LoadFlashyStyles();
                }
                // The styles follow the option: turning high contrast on while they are loaded
                // unloads them, and turning it off loads them again.
                PersistenceContainer.Options.InterfaceOptionsPersistenceChanged += (changedSender, args) =>
                {
                    if (_loadedFlashyStyles && PersistenceContainer.Options.UseHighContrastColors())
                    {
                        UnloadFlashyStyles();
                    }
                    else if(!_loadedFlashyStyles && !PersistenceContainer.Options.UseHighContrastColors())
                    {
                        LoadFlashyStyles();
                    }
                };
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
