/*
 * Shows a save notice that reacts to persistence change events for customers, inventory items,
 * transactions and program options. Each event is moved onto the synchronization context captured
 * when SubscribeTo ran. There it stops any running timers, shows the formatted save time in bold
 * and starts the bold timer. When that timer fires, the text turns normal and the disappear timer
 * starts; when that one fires, the text is cleared and the bar collapses. With the defaults a
 * notice is bold for 10 seconds, plain for 30 more, and hidden at 40 seconds, and a new save in
 * between restarts the whole cycle.
 */
using Inventory.Common;
using Inventory.Common.CustomerInformation;
using Inventory.Common.InventoryInformation;
using Inventory.Common.TransactionInformation;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Inventory.Program.Controls
{
    /// <summary>
    /// Interaction logic for SaveStatusBar.xaml
    /// </summary>
    public partial class SaveStatusBar : UserControl
    {
        /// <summary>
        /// Non-null only while a bold phase is pending; StopBoldTimer stops and nulls it, so the
        /// tick handler ignores a timer that has been replaced or stopped.
        /// </summary>
        private DispatcherTimer _boldTimer;
        private readonly object _boldTimerLock = new object();

        /// <summary>
        /// Non-null only while the hide phase is pending; the tick handler checks it under its lock
        /// before clearing and collapsing the bar.
        /// </summary>
        private DispatcherTimer _disappearTimer;
        private readonly object _disappearTimerLock = new object();

        public SaveStatusBar()
        {
            InitializeComponent();
            TimeSpanToBold = TimeSpan.FromSeconds(10.0);
            TimeSpanToDisappear = TimeSpan.FromSeconds(30.0);
            SaveMessageFormat = "{0}";
            // The bar stays collapsed until the first persistence event arrives.
            Visibility = System.Windows.Visibility.Collapsed;
        }

        public TimeSpan TimeSpanToBold { get; set; }

        public TimeSpan TimeSpanToDisappear { get; set; }

        /// <summary>
        /// Composite format for the notice: placeholder 0 receives the save time as a short time
        /// string, so the default "{0}" shows only the time.
        /// </summary>
        public String SaveMessageFormat { get; set; }

        /// <summary>
        /// Each SubscribeTo builds a new handler that captures the current synchronization context,
        /// so it must be called on the UI thread; TaskScheduler.FromCurrentSynchronizationContext
        /// throws InvalidOperationException when no context is present.
        /// </summary>
        public void SubscribeTo(ICustomerPersistence customerPersistence)
        {
            customerPersistence.CustomerChangedNotifier.PersistenceChanged += PersistenceChangedHandler<Customer>();
        }

        public void SubscribeTo(IInventoryPersistence inventoryPersistence)
        {
            inventoryPersistence.InventoryChangedNotifier.PersistenceChanged += PersistenceChangedHandler<InventoryItem>();
        }

        public void SubscribeTo(ITransactionPersistence invoicePersistence)
        {
            invoicePersistence.TransactionChangedNotifier.PersistenceChanged += PersistenceChangedHandler<Transaction>();
        }

        public void SubscribeTo(IOptionsPersistence optionsPersistence)
        {
            optionsPersistence.OptionsPersistenceChanged += PersistenceChangedHandler<PrimaryProgramOptions>();
        }

        #region Internal

        /// <summary>
        /// The scheduler is captured here, at subscription time, not when the event fires, so the
        /// UI work runs on the subscribing thread whichever thread raises the event.
        /// </summary>
        private EventHandler<PersistenceChangedEventArgs<T>> PersistenceChangedHandler<T>()
        {
            Action<Object> action = a =>
            {
                // Stopping both timers first means pending ticks from an earlier notice cannot
                // un-bold or hide this newer one.
                StopBoldTimer();
                StopDisappearTimer();
                Visibility = System.Windows.Visibility.Visible;
                //make it bold
                //and start a timer for when it should stop being bold
                PersistenceChangedEventArgs<T> args = a as PersistenceChangedEventArgs<T>;
                string message = String.Format(System.Globalization.CultureInfo.InvariantCulture, SaveMessageFormat, args.ChangedDateTime.ToShortTimeString());
                mainTextBlock.Text = message;
                mainTextBlock.FontWeight = FontWeights.Bold;
                lock (_boldTimerLock)
                {
                    _boldTimer = new DispatcherTimer();
                    _boldTimer.Interval = TimeSpanToBold;
                    _boldTimer.Tick += BoldTimerTick;
                    _boldTimer.Start();
                }
            };

            TaskScheduler scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            return (sender, args) =>
            {
                // Queues the update on the captured scheduler and returns at once, so whoever
                // raises the persistence event does not wait for the UI work.
                Task.Factory.StartNew(() => action(args), System.Threading.CancellationToken.None, TaskCreationOptions.None, scheduler);
            };
        }

        private void BoldTimerTick(object sender, EventArgs e)
        {
            lock (_boldTimerLock)
            {
                if (_boldTimer != null)
                {
                    // The bold phase is over; the notice stays visible while the disappear timer
                    // counts TimeSpanToDisappear before hiding it.
                    mainTextBlock.FontWeight = FontWeights.Normal;
                    //done making it bold
                    //start a timer for hiding the save messages
                    lock (_disappearTimerLock)
                    {
                        if (_disappearTimer == null)
                        {
                            _disappearTimer = new DispatcherTimer();
                            _disappearTimer.Interval = TimeSpanToDisappear;
                        }
                        _disappearTimer.Tick += _disappearTimer_Tick;
                        _disappearTimer.Start();
                    }
                }
            }
            // Releases the bold timer after its first tick so it does not fire again every
            // interval.
            StopBoldTimer();
        }

        private void _disappearTimer_Tick(object sender, EventArgs e)
        {
            lock (_disappearTimerLock)
            {
                if (_disappearTimer != null)
                {
                    mainTextBlock.Text = string.Empty;
                    Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            // Releases the hide timer after its first tick, so each notice is hidden once and the
            // next save starts fresh.
            StopDisappearTimer();
        }
        
        /// <summary>
        /// Stops the internal bold timer. Locks on this timer. Ensures no memory leaks occur.
        /// </summary>
        private void StopBoldTimer()
        {
            lock (_boldTimerLock)
            {
                if (_boldTimer != null)
                {
                    _boldTimer.Stop();
                    _boldTimer = null;
                }
            }
        }

        /// <summary>
        /// Stops the internal disappear timer. Locks on this timer. Ensures no memory leaks occur.
        /// </summary>
        private void StopDisappearTimer()
        {
            lock (_disappearTimerLock)
            {
                if (_disappearTimer != null)
                {
                    _disappearTimer.Stop();
                    _disappearTimer = null;
                }
            }
        }
        #endregion
    }
}
