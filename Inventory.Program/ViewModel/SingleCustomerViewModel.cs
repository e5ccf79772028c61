/*
 * Edits one customer, new or stored, and keeps an unsaved draft of it in work-in-progress storage
 * as it changes. The three factories choose the starting customer and whether the draft banner
 * shows. The private constructor then hooks the customer's property and list events, loads the
 * categories and builds every command. Each edit marks the page as dirty, hides the banner and,
 * while draft saving is on, writes the whole customer to work-in-progress storage. Saving,
 * finishing or resetting turns draft saving off and deletes the draft, and a change to Id also
 * stops it. The page must call FollowCategories to receive categories added elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Inventory.Common;
using Inventory.Common.CustomerInformation;
using Inventory.Common.Extensions;
using Inventory.Program.Resources;
using Inventory.UI;
using KSMVVM.WPF;

namespace Inventory.Program.ViewModel
{
  /// <summary>
  /// This view model is meant to be used with the SingleCustomerPage.
  /// </summary>
  public sealed class SingleCustomerViewModel : NavigatableViewModelBase
  {
    #region readonly fields

    /// <summary>
    /// Kept in a field so that FollowCategories can remove the same delegate instance from the
    /// shared notifier.
    /// </summary>
    private readonly EventHandler<PersistenceChangedEventArgs<CustomerCategory>> _categoryChanged;

    #endregion

    #region writable fields

    private Customer _customer;
    /// <summary>
    /// Set by every edit of the customer or its lists, and cleared before navigating to the phone
    /// number and category pages.
    /// </summary>
    private bool willLoseDataOnNavigate;
    private bool suppressNavigationWarning;
    private CustomerPhoneNumber _selectedPhoneNumber;
    private CustomerEmailAddress _selectedEmail;
    private CustomerAddress _selectedAddress;
    private Visibility _wipGridVisibility;
    /// <summary>
    /// Gate for draft writes: true from construction and after a reset, false once the draft is
    /// deleted or the customer's Id changes.
    /// </summary>
    private bool _saveWorkInProgressData;

    #endregion

    #region construction

    /// <summary>
    /// Starts a blank customer unless a draft for a new customer exists. In that case the draft is
    /// edited instead and the banner offering to reset it is shown.
    /// </summary>
    public static SingleCustomerViewModel NewModel(IAppNavigationService nav)
    {
      var newCustomer = new Customer();

      var wipCustomer = PersistenceContainer.WorkInProgressPersistence.Get<Customer>();
      if (wipCustomer != null)
        newCustomer = wipCustomer;

      var viewModel = new SingleCustomerViewModel(newCustomer, nav);

      if (PersistenceContainer.WorkInProgressPersistence.HasDataForNew<Customer>())
        viewModel.WorkInProgressGridVisibility = Visibility.Visible;

      return viewModel;
    }

    public static SingleCustomerViewModel ExistingModel(long customerId, IAppNavigationService nav)
    {
      // Loads the stored customer; no draft is consulted and the banner stays collapsed.
      Customer customer = PersistenceContainer.Customer.GetCustomer(customerId);

      return new SingleCustomerViewModel(customer, nav);
    }

    public static SingleCustomerViewModel FromWorkInProgress(Customer wipItem, IAppNavigationService nav)
    {
      // The initializer runs after the constructor, so it overrides the Collapsed value set there
      // and shows the banner for this draft.
      return new SingleCustomerViewModel(wipItem, nav)
      {
        WorkInProgressGridVisibility = Visibility.Visible
      };
    }

    #endregion

    #region constructor stuff

    private SingleCustomerViewModel(Customer customer, IAppNavigationService nav)
      : base(nav)
    {
      Categories = new ObservableCollection<CustomerCategory>();
      WorkInProgressGridVisibility = Visibility.Collapsed;

      // The handlers are attached only after the customer is assigned and draft saving is switched
      // on, so building the model writes no draft.
      Customer = customer;
      _saveWorkInProgressData = true;

      Customer.PropertyChanged += Customer_PropertyChanged;
      Customer.Addresses.ListChanged += Customer_ListChanged;
      Customer.EmailAddresses.ListChanged += Customer_ListChanged;
      Customer.PhoneNumbers.ListChanged += Customer_ListChanged;

      foreach (var category in PersistenceContainer.Customer.AllCategories)
      {
        Categories.Add(category);
      }

      // A category added from SingleCustomerCategoryPage is appended to the list and selected at
      // once. This raises Customer_PropertyChanged, so the draft is saved too. The page follows
      // categories through FollowCategories while it is in use.
      _categoryChanged = (sender, e) =>
      {
        if (e.RepresentsAdd)
        {
          Categories.Add(e.NewData);
          Customer.Category = e.NewData;
        }
      };

      // Deletes the draft before saving. Draft saving stays off afterwards, so later edits on this
      // page write no new draft.
      Save = new BasicCommand(() =>
      {
        DisableWorkInProgress();
        DoSave();
      }, () => Customer.IsValid());

      // SuppressNavigationWarning is raised before GoBack because nothing here clears
      // WillLoseDataOnNavigate.
      Finish = new BasicCommand(() =>
      {
        DisableWorkInProgress();
        DoSave();
        SuppressNavigationWarning = true;
        this.Nav.GoBack();
      }, () => Customer.IsValid());

      // Cancel leaves the draft in storage; in this class only Save, Finish and the reset delete
      // it.
      Cancel = new BasicCommand(() =>
      {
        nav.GoBack();
      });

      AddCategory = new BasicCommand(() =>
      {
        WillLoseDataOnNavigate = false;
        this.Nav.Navigate(() => new SingleCustomerCategoryPage(Customer));
      });

      // Discards the draft and returns to a blank customer (Id 0) or to the stored copy (any other
      // Id). The handlers come off the old object first, so they never write a draft for it, and
      // go onto the new one only after Customer is replaced. Draft saving is re-enabled last. The
      // discount and tax-exempt properties are raised by hand because the new customer may have
      // another category.
      WorkInProgressReset = new BasicCommand(() =>
      {
        Customer.PropertyChanged -= Customer_PropertyChanged;
        Customer.Addresses.ListChanged -= Customer_ListChanged;
        Customer.EmailAddresses.ListChanged -= Customer_ListChanged;
        Customer.PhoneNumbers.ListChanged -= Customer_ListChanged;
        WorkInProgressGridVisibility = Visibility.Collapsed;
        DisableWorkInProgress();

        if (Customer.Id == 0)
        {
          Customer = new Customer();
        }
        else
        {
          var id = Customer.Id;
          Customer = PersistenceContainer.Customer.GetCustomer(id);
        }

        Customer.PropertyChanged += Customer_PropertyChanged;
        Customer.Addresses.ListChanged += Customer_ListChanged;
        Customer.EmailAddresses.ListChanged += Customer_ListChanged;
        Customer.PhoneNumbers.ListChanged += Customer_ListChanged;
        OnPropertyChanged(nameof(DiscountText));
        OnPropertyChanged(nameof(TaxExemptLabelVisibility));
        _saveWorkInProgressData = true;
      });

      // The phone number commands clear WillLoseDataOnNavigate before navigating, while the email
      // and address commands below raise SuppressNavigationWarning instead.
      var add = new BasicCommand(() =>
      {
        WillLoseDataOnNavigate = false;
        this.Nav.Navigate(() => new SinglePhoneNumberPage(Customer));
      });

      var edit = new BasicCommand(() =>
      {
        // The null check repeats the CanExecute test for callers that execute without asking
        // first.
        if (_selectedPhoneNumber != null)
        {
          WillLoseDataOnNavigate = false;
          this.Nav.Navigate(() => new SinglePhoneNumberPage(Customer, _selectedPhoneNumber));
        }
      }, () => _selectedPhoneNumber != null);

      var remove = new BasicCommand(() =>
      {
        if (_selectedPhoneNumber != null)
        {
          Customer.PhoneNumbers.Remove(_selectedPhoneNumber);
        }
      }, () => _selectedPhoneNumber != null);

      // Anonymous objects let bindings reach the commands by path, such as
      // PhoneNumberCommands.Edit.
      PhoneNumberCommands = new { Add = add, Edit = edit, Remove = remove };

      var addEmail = new BasicCommand(() =>
      {
        SuppressNavigationWarning = true;
        this.Nav.Navigate(() => new SingleEmailPage(Customer));
      });

      var editEmail = new BasicCommand(() =>
      {
        if (_selectedEmail != null)
        {
          SuppressNavigationWarning = true;
          this.Nav.Navigate(() => new SingleEmailPage(Customer, _selectedEmail));
        }
      }, () => _selectedEmail != null);

      var removeEmail = new BasicCommand(() =>
      {
        if (_selectedEmail != null)
        {
          Customer.EmailAddresses.Remove(_selectedEmail);
        }
      }, () => _selectedEmail != null);

      EmailCommands = new { Add = addEmail, Edit = editEmail, Remove = removeEmail };

      var addAddress = new BasicCommand(() =>
      {
        SuppressNavigationWarning = true;
        this.Nav.Navigate(() => new SingleAddressPage(Customer));
      });

      var editAddress = new BasicCommand(() =>
      {
        if (_selectedAddress != null)
        {
          SuppressNavigationWarning = true;
          this.Nav.Navigate(() => new SingleAddressPage(Customer, _selectedAddress));
        }
      }, () => _selectedAddress != null);

      var removeAddress = new BasicCommand(() =>
      {
        if (_selectedAddress != null)
        {
          Customer.Addresses.Remove(_selectedAddress);
        }
      }, () => _selectedAddress != null);

      AddressCommands = new { Add = addAddress, Edit = editAddress, Remove = removeAddress };
    }

    #endregion

    #region publics

    public Customer Customer
    {
      get { return _customer; }
      private set
      {
        // Compares references, so assigning the same customer raises nothing.
        if (_customer != value)
        {
          _customer = value;
          OnPropertyChanged(nameof(Customer));
        }
      }
    }

    public ICommand Save { get; private set; }
    public ICommand Finish { get; private set; }
    public ICommand Cancel { get; private set; }
    public ICommand AddCategory { get; private set; }
    public ICommand WorkInProgressReset { get; private set; }
    public object PhoneNumberCommands { get; private set; }
    public object EmailCommands { get; private set; }
    public object AddressCommands { get; private set; }

    public ObservableCollection<CustomerCategory> Categories { get; private set; }

    public bool WillLoseDataOnNavigate
    {
      get { return willLoseDataOnNavigate; }
      set
      {
        if (willLoseDataOnNavigate != value)
        {
          willLoseDataOnNavigate = value;
          OnPropertyChanged(nameof(WillLoseDataOnNavigate));
        }
      }
    }

    public bool SuppressNavigationWarning
    {
      get { return suppressNavigationWarning; }
      set
      {
        if (suppressNavigationWarning != value)
        {
          suppressNavigationWarning = value;
          OnPropertyChanged(nameof(SuppressNavigationWarning));
        }
      }
    }

    public CustomerPhoneNumber SelectedPhoneNumber
    {
      get { return _selectedPhoneNumber; }
      set
      {
        if (_selectedPhoneNumber != value)
        {
          _selectedPhoneNumber = value;
          OnPropertyChanged(nameof(SelectedPhoneNumber));
        }
      }
    }

    public CustomerEmailAddress SelectedEmail
    {
      get { return _selectedEmail; }
      set
      {
        if (_selectedEmail != value)
        {
          _selectedEmail = value;
          OnPropertyChanged(nameof(SelectedEmail));
        }
      }
    }

    public CustomerAddress SelectedAddress
    {
      get { return _selectedAddress; }
      set
      {
        if (_selectedAddress != value)
        {
          _selectedAddress = value;
          OnPropertyChanged(nameof(SelectedAddress));
        }
      }
    }

    public string DiscountText
    {
      get
      {
        // Empty when there is no category. Otherwise the rate is formatted as a percentage in the
        // current culture, for example 0.15 as "15.00%" in en-US, and placed into the resource
        // format.
        if (Customer == null || Customer.Category == null)
          return string.Empty;

        return string.Format(CultureInfo.InvariantCulture,
            InterfaceResources.Common_PercentDiscountFormat,
            Customer.Category.DefaultDiscountRate.ToString("P", CultureInfo.CurrentCulture));
      }
    }

    public Visibility TaxExemptLabelVisibility
    {
      get
      {
        if (Customer != null && Customer.Category != null && Customer.Category.DefaultTaxExempt)
          return Visibility.Visible;
        else
          return Visibility.Collapsed;
      }
    }

    public Visibility IsHiddenCheckBoxVisibility
    {
      get
      {
        // Collapsed while the customer has Id 0.
        if (Customer.Id == 0)
          return Visibility.Collapsed;
        else
          return Visibility.Visible;
      }
    }

    public Visibility WorkInProgressGridVisibility
    {
      get { return _wipGridVisibility; }
      set
      {
        if (_wipGridVisibility != value)
        {
          _wipGridVisibility = value;
          OnPropertyChanged(nameof(WorkInProgressGridVisibility));
        }
      }
    }

    /// <summary>
    /// Starts or stops following added categories. The page starts when it loads and stops when
    /// it is left for good, so the shared notifier keeps no old model alive.
    /// </summary>
    public void FollowCategories(bool follow)
    {
      // Removing first keeps the handler attached at most once, however often this is called;
      // removing a handler that is not attached does nothing.
      PersistenceContainer.Customer.CategoryChangedNotifier.PersistenceChanged -= _categoryChanged;
      if (follow)
        PersistenceContainer.Customer.CategoryChangedNotifier.PersistenceChanged += _categoryChanged;
    }

    #endregion

    #region privates

    private void DoSave()
    {
      // Validity is checked again here because the command's CanExecute result may be out of date
      // when it runs.
      if (Customer.IsValid())
        PersistenceContainer.Customer.Save(Customer);
    }

    private void Customer_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The displayed discount and tax-exempt label come from the category, so they are raised
      // only for that property.
      if (e.PropertyName == nameof(Customer.Category))
      {
        OnPropertyChanged(nameof(DiscountText));
        OnPropertyChanged(nameof(TaxExemptLabelVisibility));
      }

      WillLoseDataOnNavigate = true;
      WorkInProgressGridVisibility = Visibility.Collapsed;

      if (!_saveWorkInProgressData)
        return;

      // A change to Id turns draft saving off instead of writing a draft for it.
      if (e.PropertyName == nameof(Customer.Id))
      {
        _saveWorkInProgressData = false;
      }
      else
      {
        PersistenceContainer.WorkInProgressPersistence.Save(Customer);
      }
    }

    private void Customer_ListChanged(object sender, ListChangedEventArgs e)
    {
      // Mirrors the property handler for additions, removals and item changes in the address,
      // email and phone lists, but has no Id rule.
      WillLoseDataOnNavigate = true;
      WorkInProgressGridVisibility = Visibility.Collapsed;

      if (!_saveWorkInProgressData)
        return;

      PersistenceContainer.WorkInProgressPersistence.Save(Customer);
    }

    private void DisableWorkInProgress()
    {
      _saveWorkInProgressData = false;
      // Drafts of new customers are deleted without a key; drafts of stored customers are deleted
      // by their Id.
      if (Customer.Id == 0)
        PersistenceContainer.WorkInProgressPersistence.Delete<Customer>();
      else
        PersistenceContainer.WorkInProgressPersistence.Delete<Customer>(Customer.Id);
    }

    #endregion
  }
}
