/*
 * Backs the options page. It loads the primary program options and the WPF interface options from
 * persistence and lets the view edit those instances directly. Both are written back only when
 * Finish runs. A change to any property on either object sets WillLoseDataOnNavigate, and Finish
 * sets SuppressNavigationWarning before it navigates back. Four template commands open an editor
 * on either the user's custom file or a bundled default, and a BindingList of RoundingTestItem
 * rows previews the chosen rounding type, kept in step by handlers on the primary options'
 * PropertyChanged event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Inventory.Common;
using Inventory.UI;
using Inventory.Common.Extensions;
using System.IO;
using Inventory.Program.Resources;
using Inventory.Program.Utility;

namespace Inventory.Program.ViewModel
{
    public sealed class OptionsViewModel : NavigatableViewModelBase
    {
        /// <summary>
        /// Set true by PropertyChangedHandler when either options object reports a change; nothing
        /// in this class sets it back to false.
        /// </summary>
        private bool _willLoseDataOnNavigate;
        /// <summary>
        /// Set by DoFinish before it saves and navigates back.
        /// </summary>
        private bool _suppressNavigationWarning;
        /// <summary>
        /// The view binds to and edits these instances directly, but they are persisted only in
        /// DoFinish, so Cancel leaves the stored options unchanged.
        /// </summary>
        private PrimaryProgramOptions _primaryOptions;
        private WpfInterfaceOptions _wpfOptions;
        /// <summary>
        /// Supplies IsPageValid, which the Finish command's CanExecute combines with the options'
        /// own validation.
        /// </summary>
        private IValidatablePage _page;

        //For convenience... We do not want to have to keep reentering the order number if the auto set is disabled.
        private bool _autoSetOrderNumber;
        private bool _autoSetPaymentNumber;

        public OptionsViewModel(KSMVVM.WPF.IAppNavigationService nav, IValidatablePage page)
            : base(nav)
        {
            _primaryOptions = PersistenceContainer.Options.GetPrimaryProgramOptions();
            _wpfOptions = PersistenceContainer.Options.GetWpfOptions();

            // These subscriptions come before the AutoSet properties are assigned below, but those
            // properties belong to this view model, so setting them does not mark the page dirty.
            _primaryOptions.PropertyChanged += PropertyChangedHandler;
            _wpfOptions.PropertyChanged += PropertyChangedHandler;

            _page = page;

            // The toggles start from whether the stored options already hold a next number;
            // DoFinish turns a toggle that is off into an empty next number.
            AutoSetOrderNumber = _primaryOptions.HasNextOrderNumber;
            AutoSetPaymentNumber = _primaryOptions.HasNextPaymentNumber;

            Finish = new KSMVVM.WPF.BasicCommand(
                DoFinish,
                () =>
                    {
                        // Finish is enabled only when both options objects and the page all
                        // validate.
                        return _primaryOptions.IsValid() && _wpfOptions.IsValid() && _page.IsPageValid;
                    }
            );

            Cancel = new KSMVVM.WPF.BasicCommand(
                () =>
                    {
                        nav.GoBack();
                    }
            );

            // Anonymous Key/Value pairs pair a localized label with each of the three rounding
            // types offered.
            RoundingTypeItems = new ArrayList()
                {
                    new { Key = InterfaceResources.OptionsPage_RoundUp, Value = RoundingType.RoundUp },
                    new { Key = InterfaceResources.OptionsPage_RoundDown, Value = RoundingType.RoundDown },
                    new { Key = InterfaceResources.OptionsPage_RoundHalf, Value = RoundingType.RoundUpHalf }
                };

            EditOrderTemplate = new KSMVVM.WPF.BasicCommand(() =>
                {
                    string sourceFile = string.Empty;
                    string destinationFile = string.Empty;

                    // With a custom format the file is edited in place, so source and destination
                    // are the same path. Otherwise the source is the bundled default under the
                    // relative Content folder, and the destination is a file of the same name in
                    // the user's program data directory.
                    if (_primaryOptions.IsUsingCustomOrderFormat)
                    {
                        sourceFile = _primaryOptions.InvoiceFormatFileName;
                        destinationFile = _primaryOptions.InvoiceFormatFileName;
                    }
                    else
                    {
                        sourceFile = "Content\\Order Format.xaml";
                        destinationFile = Path.Combine(Utility.DirectoryHelper.UserProgramDataDirectory, "Order Format.xaml");
                    }

                    nav.Navigate<OrderTemplateEditorPage>(() => new OrderTemplateEditorPage(sourceFile, destinationFile));
                }
            );

            EditOrderSpilloverTemplate = new KSMVVM.WPF.BasicCommand(() =>
                {
                    string sourceFile = string.Empty;
                    string destinationFile = string.Empty;

                    // Same source and destination choice as EditOrderTemplate, driven by the
                    // spillover format flag and file name.
                    if (_primaryOptions.IsUsingCustomOrderSpilloverFormat)
                    {
                        sourceFile = _primaryOptions.OrderSpilloverFileName;
                        destinationFile = _primaryOptions.OrderSpilloverFileName;
                    }
                    else
                    {
                        sourceFile = "Content\\Order Continued Format.xaml";
                        destinationFile = Path.Combine(DirectoryHelper.UserProgramDataDirectory, "Order Continued Format.xaml");
                    }

                    nav.Navigate<OrderSpilloverTemplateEditorPage>(() => new OrderSpilloverTemplateEditorPage(sourceFile, destinationFile));
                }
            );

            EditStatementTemplate = new KSMVVM.WPF.BasicCommand(() =>
                {
                    string sourceFile = string.Empty;
                    string destinationFile = string.Empty;

                    // Same choice again, for the statement format.
                    if (_primaryOptions.IsUsingCustomStatementFormat)
                    {
                        sourceFile = _primaryOptions.StatementFormatFileName;
                        destinationFile = _primaryOptions.StatementFormatFileName;
                    }
                    else
                    {
                        sourceFile = "Content\\Statement Format.xaml";
                        destinationFile = Path.Combine(DirectoryHelper.UserProgramDataDirectory, "Statement Format.xaml");
                    }

                    nav.Navigate<StatementTemplateEditorPage>(() => new StatementTemplateEditorPage(sourceFile, destinationFile));
                }
            );

            EditStatementSpilloverTemplate = new KSMVVM.WPF.BasicCommand(() =>
                {
                    string sourceFile = string.Empty;
                    string destinationFile = string.Empty;

                    if (_primaryOptions.IsUsingCustomStatementSpilloverFormat)
                    {
                        sourceFile = _primaryOptions.StatementSpilloverFileName;
                        destinationFile = _primaryOptions.StatementSpilloverFileName;
                    }
                    else
                    {
                        sourceFile = "Content\\Statement Continued Format.xaml";
                        destinationFile = Path.Combine(Utility.DirectoryHelper.UserProgramDataDirectory, "Statement Continued Format.xaml");
                    }

                    nav.Navigate<StatementSpilloverTemplateEditorPage>(() => new StatementSpilloverTemplateEditorPage(sourceFile, destinationFile));
                }
            );

            // The one sample row is priced at 10.01; the object initializer sets RoundingType
            // before InputPrice, and each of those setters recomputes OutputPrice.
            RoundingTestItems = new BindingList<RoundingTestItem>
                {
                    new RoundingTestItem { RoundingType = _primaryOptions.RoundingType, InputPrice = 10.01M }
                };
            // Hooked after the sample row exists, so only rows added later pass through
            // RoundingTestItems_ListChanged.
            RoundingTestItems.ListChanged += RoundingTestItems_ListChanged;

            // A second handler on the same event; delegates run in subscription order, so it runs
            // after PropertyChangedHandler, and it reacts only to RoundingType.
            _primaryOptions.PropertyChanged += RoundingTypeChangedHandler;
        }

        public ICommand Finish { get; private set; }

        public ICommand Cancel { get; private set; }

        public ICommand EditOrderTemplate { get; private set; }

        public ICommand EditOrderSpilloverTemplate { get; private set; }

        public ICommand EditStatementTemplate { get; private set; }

        public ICommand EditStatementSpilloverTemplate { get; private set; }

        public bool WillLoseDataOnNavigate
        {
            get
            {
                return _willLoseDataOnNavigate;
            }
            set
            {
                if (_willLoseDataOnNavigate != value)
                {
                    _willLoseDataOnNavigate = value;
                    OnPropertyChanged(nameof(WillLoseDataOnNavigate));
                }
            }
        }

        public bool SuppressNavigationWarning
        {
            get
            {
                return _suppressNavigationWarning;
            }
            set
            {
                if (_suppressNavigationWarning != value)
                {
                    _suppressNavigationWarning = value;
                    OnPropertyChanged(nameof(SuppressNavigationWarning));
                }
            }
        }

        public PrimaryProgramOptions Primary
        {
            get
            {
                return _primaryOptions;
            }
        }

        public WpfInterfaceOptions Wpf
        {
            get
            {
                return _wpfOptions;
            }
        }

        public bool AutoSetOrderNumber
        {
            get
            {
                return _autoSetOrderNumber;
            }
            set
            {
                if (_autoSetOrderNumber != value)
                {
                    _autoSetOrderNumber = value;
                    OnPropertyChanged(nameof(AutoSetOrderNumber));
                }
            }
        }

        public bool AutoSetPaymentNumber
        {
            get
            {
                return _autoSetPaymentNumber;
            }
            set
            {
                if (_autoSetPaymentNumber != value)
                {
                    _autoSetPaymentNumber = value;
                    OnPropertyChanged(nameof(AutoSetPaymentNumber));
                }
            }
        }

        /// <summary>
        /// Non-generic so it can hold the anonymous-type entries built in the constructor, each
        /// with a Key label and a RoundingType Value.
        /// </summary>
        public IEnumerable RoundingTypeItems { get; private set; }

        public BindingList<RoundingTestItem> RoundingTestItems { get; private set; }

        private void DoFinish()
        {
            // Set first, while WillLoseDataOnNavigate is still true, so the navigation at the end
            // counts as intentional.
            SuppressNavigationWarning = true;

            // Clearing waits until Finish, so switching the toggle off and on while editing does
            // not lose the typed number; a disabled toggle is stored as an empty string.
            if (!_autoSetOrderNumber)
            {
                _primaryOptions.NextOrderNumber = string.Empty;
            }

            if (!_autoSetPaymentNumber)
            {
                _primaryOptions.NextPaymentNumber = string.Empty;
            }

            // Both option sets are saved one after the other before navigating; this is the only
            // place this view model saves anything.
            PersistenceContainer.Options.Save(_primaryOptions);
            PersistenceContainer.Options.Save(_wpfOptions);

            Nav.GoBack();
        }

        private void RoundingTestItems_ListChanged(object sender, ListChangedEventArgs e)
        {
            // A new row would otherwise keep whatever RoundingType it was built with, so it is
            // aligned with the current option; other list changes are ignored.
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                RoundingTestItems[e.NewIndex].RoundingType = _primaryOptions.RoundingType;
            }
        }

        private void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // Any property name counts, whether or not it is persisted.
            WillLoseDataOnNavigate = true;
        }

        private void RoundingTypeChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // nameof on the member access yields the plain string "RoundingType", which is
            // compared with the name of the changed property.
            if (e.PropertyName == nameof(_primaryOptions.RoundingType))
            {
                foreach (RoundingTestItem item in RoundingTestItems)
                {
                    item.RoundingType = _primaryOptions.RoundingType;
                }
            }
        }

        /// <summary>
        /// One preview row: setting InputPrice or RoundingType recomputes OutputPrice, whose setter
        /// is private.
        /// </summary>
        public sealed class RoundingTestItem : INotifyPropertyChanged
        {
            private decimal _inputPrice;
            private decimal _outputPrice;
            private RoundingType _roundingType;

            public event PropertyChangedEventHandler PropertyChanged;

            public decimal InputPrice
            {
                get
                {
                    return _inputPrice;
                }
                set
                {
                    if (_inputPrice != value)
                    {
                        _inputPrice = value;
                        OnPropertyChanged(nameof(InputPrice));
                    }
                }
            }

            public decimal OutputPrice
            {
                get
                {
                    return _outputPrice;
                }
                private set
                {
                    if (_outputPrice != value)
                    {
                        _outputPrice = value;
                        OnPropertyChanged(nameof(OutputPrice));
                    }
                }
            }

            public RoundingType RoundingType
            {
                get
                {
                    return _roundingType;
                }
                set
                {
                    if (_roundingType != value)
                    {
                        _roundingType = value;
                        OnPropertyChanged(nameof(RoundingType));
                    }
                }
            }

            /// <summary>
            /// OutputPrice is updated before the triggering name is raised, so a listener handling
            /// the InputPrice or RoundingType notification already sees the new output. Setting
            /// OutputPrice re-enters this method with its own name, which skips the recomputation
            /// and only raises the event.
            /// </summary>
            private void OnPropertyChanged(string name)
            {
                if (name.Equals(nameof(InputPrice)) || name.Equals(nameof(RoundingType)))
                {
                    // Rounds to two decimal places using the row's rounding type, as
                    // InventoryMath.Round applies it.
                    OutputPrice = InventoryMath.Round(_inputPrice, 2, _roundingType);
                }

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
