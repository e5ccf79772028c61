/*
 * Keeps program options and interface options together in one XML file, cached in memory after the
 * first Load. Saving either half validates it, reads its previous value, writes both halves back
 * with the other half unchanged, and then raises that half's change event with the old and new
 * values. A missing file is created with defaults on first read. Order and payment numbers are
 * handed out under named mutexes: the cache is dropped, the file read, the counter advanced and
 * the file saved before the mutex is released.
 */
namespace Inventory.Persistence.SingleUser
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Xml.Serialization;
    using Common;
    using Common.Extensions;
    using Common.TransactionInformation;

    public sealed class OptionsPersistence : IOptionsPersistence
    {
        /// <summary>
        /// Named mutexes, one per counter, so order and payment numbering do not wait on each
        /// other, and other processes opening the same names share them.
        /// </summary>
        private static readonly Mutex orderNumberMutex;
        private static readonly Mutex paymentNumberMutex;

        /// <summary>
        /// Cache of the whole file; null means the next Load reads the file again.
        /// </summary>
        private OptionsToSave _options;

        static OptionsPersistence()
        {
            var assemblyGuid = Assembly.GetAssembly(typeof(OptionsPersistence)).GetType().GUID;
            var mutexBaseName = "Local" + assemblyGuid;

            orderNumberMutex = new Mutex(false, mutexBaseName + "-Order");
            paymentNumberMutex = new Mutex(false, mutexBaseName + "-Payment");
        }

        public string FileName { get; private set; }

        public event EventHandler<PersistenceChangedEventArgs<PrimaryProgramOptions>> OptionsPersistenceChanged;
        public event EventHandler<PersistenceChangedEventArgs<WpfInterfaceOptions>> InterfaceOptionsPersistenceChanged;

        public OptionsPersistence(string optionsFileName)
        {
            // An empty name is rejected with the same ArgumentNullException as null.
            if (string.IsNullOrEmpty(optionsFileName))
            {
                throw new ArgumentNullException("optionsFileName");
            }

            this.FileName = optionsFileName;
        }

        public void Save(PrimaryProgramOptions options)
        {
            // Validation runs before anything is read or written, so options that fail it never
            // reach the file.
            options.Validate();

            // Read before saving, since afterwards the cache already holds the new value and the
            // event could not carry the old one.
            var oldOptions = this.GetPrimaryProgramOptions();

            this.Save(new OptionsToSave
            {
                Primary = options,
                Wpf = this.GetWpfOptions(),
            });

            this.OnOptionsPersistenceChanged(
                PersistenceChangedEventArgs<PrimaryProgramOptions>.GenerateArgsForUpdate(
                    oldOptions,
                    options));
        }

        public void Save(WpfInterfaceOptions options)
        {
            options.Validate();

            var oldOptions = this.GetWpfOptions();

            this.Save(new OptionsToSave
            {
                Primary = this.GetPrimaryProgramOptions(),
                Wpf = options,
            });

            this.OnOptionsPersistenceChanged(
                PersistenceChangedEventArgs<WpfInterfaceOptions>.GenerateArgsForUpdate(
                    oldOptions,
                    options));
        }

        /// <summary>
        /// _options is replaced before writing, so later reads return these options without
        /// touching the file; File.Create replaces any previous content.
        /// </summary>
        private void Save(OptionsToSave options)
        {
            _options = options;
            var serializer = new XmlSerializer(typeof(OptionsToSave));
            using (var stream = File.Create(this.FileName))
            {
                serializer.Serialize(stream, options);
            }
        }

        public PrimaryProgramOptions GetPrimaryProgramOptions()
        {
            // Callers get Copy() of the cached part rather than the cached object itself.
            return this.Load().Primary.Copy();
        }

        public WpfInterfaceOptions GetWpfOptions()
        {
            return this.Load().Wpf.Copy();
        }

        /// <summary>
        /// Lookup order: the cached value, else the file, else defaults, which Save also writes out
        /// and so creates the file.
        /// </summary>
        private OptionsToSave Load()
        {
            if (_options != null)
            {
                return _options;
            }

            if (File.Exists(this.FileName))
            {
                var serializer = new XmlSerializer(typeof(OptionsToSave));
                using (var stream = File.OpenRead(this.FileName))
                {
                    _options = serializer.Deserialize(stream) as OptionsToSave;
                }
            }
            else
            {
                var options = new OptionsToSave
                {
                    Primary = PrimaryProgramOptions.Default,
                    Wpf = WpfInterfaceOptions.Default,
                };

                this.Save(options);
            }

            return _options;
        }

        public string GenerateOrderNumber()
        {
            orderNumberMutex.WaitOne();
            try
            {
                // The read, increment and save all happen under the mutex, and the file is read
                // again there, so two callers, in any process, never get the same number.
                _options = null;
                var options = this.GetPrimaryProgramOptions();

                // A counter that is not configured cannot produce numbers, so the call fails with
                // NotSupportedException before anything is saved.
                if (!options.HasNextOrderNumber)
                {
                    throw new NotSupportedException();
                }

                var number = options.NextOrderNumber;

                // The caller receives the number as read while the file gets its successor: if
                // NextOrderNumber was N, N is returned and IncrementNumber(N) is stored. Saving
                // through the public overload also validates, keeps the interface half and raises
                // OptionsPersistenceChanged, all while the mutex is held.
                options.NextOrderNumber = Transaction.IncrementNumber(number);
                // Only primary options are saved.
                this.Save(options);

                return number;
            }
            finally
            {
                // Released however the call ends, since a held mutex would block every later
                // caller.
                orderNumberMutex.ReleaseMutex();
            }
        }

        public string GeneratePaymentNumber()
        {
            // Same steps as GenerateOrderNumber, on its own mutex and counter.
            paymentNumberMutex.WaitOne();
            try
            {
                _options = null;
                var options = this.GetPrimaryProgramOptions();

                if (!options.HasNextPaymentNumber)
                {
                    throw new NotSupportedException();
                }

                var number = options.NextPaymentNumber;

                options.NextPaymentNumber = Transaction.IncrementNumber(number);
                this.Save(options);

                return number;
            }
            finally
            {
                paymentNumberMutex.ReleaseMutex();
            }
        }

        private void OnOptionsPersistenceChanged(PersistenceChangedEventArgs<PrimaryProgramOptions> e)
        {
            // Reading the delegate once into a local means a handler removed on another thread
            // between the null check and the call cannot cause a null invocation.
            var handler = Volatile.Read(ref this.OptionsPersistenceChanged);

            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnOptionsPersistenceChanged(PersistenceChangedEventArgs<WpfInterfaceOptions> e)
        {
            // This overload raises InterfaceOptionsPersistenceChanged, so saving interface options
            // notifies that event and not OptionsPersistenceChanged.
            var handler = Volatile.Read(ref this.InterfaceOptionsPersistenceChanged);

            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
