/*
 * Edits one inventory item, new or stored, and keeps an unsaved draft of it in work-in-progress
 * storage. Before saving a new item, it warns if the item's name or number already exists. Save
 * and Finish run ShowWarningMessage first. When that finds a duplicate, it opens a WarningPage and
 * the save moves into that page's callback; otherwise the caller saves directly. The
 * IValidatablePage passed in helps decide whether Save and Finish can run. Property changes of the
 * item update the dependent visibility properties and, while draft saving is on, write the draft.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using Inventory.Common.Extensions;
using System.Windows.Input;

using Inventory.Common.InventoryInformation;
using Inventory.Program.Extensions;
using Inventory.Program.Resources;
using Inventory.UI;
using KSMVVM.WPF;

namespace Inventory.Program.ViewModel
{
  /// <summary>
  /// This view model is meant to be used with the SingleItemPage.
  /// </summary>
  public sealed class SingleItemViewModel : NavigatableViewModelBase
  {
    #region readonly fields

    #endregion

    #region writable fields

    private bool _suppressNavigationWarning;
    private bool _willLoseDataOnNavigate;
    private Visibility _wipGridVisibility;
    private InventoryItem _item;
    private IValidatablePage _page;
    private bool _saveWorkInProgressData;
    /// <summary>
    /// Set for an item with Id 0 at construction and on reset to a blank item, and cleared after a
    /// Save. ShowWarningMessage checks for duplicates only while it is set.
    /// </summary>
    private bool _checkForWarnings;

    #endregion

    #region construction

    public static SingleItemViewModel NewModel(IAppNavigationService nav, IValidatablePage page)
    {
      // New items track quantity by default. A draft for a new item, if one exists, replaces this
      // item and shows the reset banner.
      var newItem = new InventoryItem() { TrackInventoryQuantity = true };

      var wipItem = PersistenceContainer.WorkInProgressPersistence.Get<InventoryItem>();
      if (wipItem != null)
        newItem = wipItem;

      var viewModel = new SingleItemViewModel(newItem, nav, page);

      if(PersistenceContainer.WorkInProgressPersistence.HasDataForNew<InventoryItem>())
        viewModel.WorkInProgressGridVisibility = Visibility.Visible;

      return viewModel;
    }

    public static SingleItemViewModel ExistingModel(long itemId, IAppNavigationService nav, IValidatablePage page)
    {
      var loadedItem = PersistenceContainer.Inventory.GetItem(itemId);

      return new SingleItemViewModel(loadedItem, nav, page);
    }

    public static SingleItemViewModel FromWorkInProgress(InventoryItem wipItem, IAppNavigationService nav, IValidatablePage page)
    {
      // The initializer runs after the constructor and overrides its Collapsed value.
      return new SingleItemViewModel(wipItem, nav, page)
      {
        WorkInProgressGridVisibility = Visibility.Visible
      };
    }

    #endregion

    #region constructor stuff

    private SingleItemViewModel(InventoryItem item, IAppNavigationService nav, IValidatablePage page)
      : base(nav)
    {
      _page = page;
      Item = item;
      _saveWorkInProgressData = true;
      // Only a new item can clash with the name or number of a stored one.
      _checkForWarnings = item.Id == 0;
      WorkInProgressGridVisibility = Visibility.Collapsed;

      CategoryItemsSource = PersistenceContainer.Inventory.AllItemCategories;

      Item.PropertyChanged += Item_PropertyChanged;

      // Both commands need the item to be valid and the page to report its own fields valid.
      Save = new BasicCommand(DoSave,
          () => _item.IsValid() && _page.IsPageValid);

      Finish = new BasicCommand(DoFinish,
          () => _item.IsValid() && _page.IsPageValid);

      Cancel = new BasicCommand(() =>
      {
        nav.GoBack();
      });

      // Unhooks the item, deletes the draft, then reloads the stored item or starts a blank one
      // that tracks quantity, and hooks the new item. A blank item also turns duplicate checks
      // back on, since it has no Id yet.
      WorkInProgressReset = new BasicCommand(() =>
      {
        Item.PropertyChanged -= Item_PropertyChanged;
        WorkInProgressGridVisibility = Visibility.Collapsed;
        DisableWorkInProgress();
        if (Item.Id == 0)
        {
          Item = new InventoryItem() { TrackInventoryQuantity = true };
          _checkForWarnings = true;
        }
        else
        {
          long id = Item.Id;
          Item = PersistenceContainer.Inventory.GetItem(id);
        }

        Item.PropertyChanged += Item_PropertyChanged;
        _saveWorkInProgressData = true;
      });
    }

    #endregion

    #region commands

    public ICommand Save { get; private set; }
    public ICommand Finish { get; private set; }
    public ICommand Cancel { get; private set; }
    public ICommand WorkInProgressReset { get; private set; }

    #endregion

    #region properties

    public bool WillLoseDataOnNavigate
    {
      get { return _willLoseDataOnNavigate; }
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
      get { return _suppressNavigationWarning; }
      set
      {
        if (_suppressNavigationWarning != value)
        {
          _suppressNavigationWarning = value;
          OnPropertyChanged(nameof(SuppressNavigationWarning));
        }
      }
    }

    public Visibility QuantityFieldVisibility
    {
      get
      {
        // Read from the primary program options on every get, so the field follows the global
        // setting rather than the item's own TrackInventoryQuantity.
        if (PersistenceContainer.Options.GetPrimaryProgramOptions().TrackInventoryQuantities)
          return Visibility.Visible;
        else
          return Visibility.Collapsed;
      }
    }

    public Visibility DiscontinuedCheckBoxVisibility
    {
      get
      {
        if (Item.Id == 0)
          return Visibility.Collapsed;
        else
          return Visibility.Visible;
      }
    }

    public InventoryItem Item
    {
      get { return _item; }
      set
      {
        if (_item != value)
        {
          _item = value;
          OnPropertyChanged(nameof(Item));
        }
      }
    }

    public Visibility UnitPriceGridVisibility
    {
      get
      {
        // The unit price grid and the markup grid are always opposite: one is Visible while the
        // other is Collapsed.
        if (Item.UseCostPlusMarkupAsUnitPrice)
          return Visibility.Collapsed;
        else
          return Visibility.Visible;
      }
    }

    public Visibility CostRequiredLabelVisibility
    {
      get
      {
        // Shows exactly when the markup grid shows, that is, when UseCostPlusMarkupAsUnitPrice is
        // true.
        return MarkupGridVisibility;
      }
    }

    public Visibility MarkupGridVisibility
    {
      get
      {
        if (Item.UseCostPlusMarkupAsUnitPrice)
          return Visibility.Visible;
        else
          return Visibility.Collapsed;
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

    public IEnumerable CategoryItemsSource { get; private set; }

    #endregion

    #region privates

    private void DoSave()
    {
      // ShowWarningMessage returns true when it has opened a warning page. The save then happens
      // in that page's callback, so it must not also happen here.
      if (!ShowWarningMessage(false))
      {
        DisableWorkInProgress();
        PersistenceContainer.Inventory.Save(_item);

        // after saving the item, turn off duplicate-checking.  If the item is
        // saved a second time, it will definitely create an issue
        _checkForWarnings = false;
      }
    }

    private void DoFinish()
    {
      if (!ShowWarningMessage(true))
      {
        DisableWorkInProgress();
        PersistenceContainer.Inventory.Save(_item);
        // Finish also leaves the page; SuppressNavigationWarning was already raised inside
        // ShowWarningMessage.
        Nav.GoBack();
      }
    }

    private bool ShowWarningMessage(bool isForFinish)
    {
      // Each check needs duplicate checking to be on and its own option enabled. A disabled check
      // counts as no duplicate, so storage is not queried for it. Example: with only the name
      // option on and an existing item of the same name, duplicateNameWarning is true,
      // duplicateNumberWarning is false and the warning names the item.
      bool checkName = _checkForWarnings && PersistenceContainer.Options.GetWpfOptions().ShowItemNameWarning;
      bool checkNumber = _checkForWarnings && PersistenceContainer.Options.GetWpfOptions().ShowItemNumberWarning;
      bool duplicateNameWarning = checkName ? PersistenceContainer.Inventory.ItemExistsWithName(_item.Name) : false;
      bool duplicateNumberWarning = checkNumber ? PersistenceContainer.Inventory.ItemExistsWithNumber(_item.Number) : false;
      bool showWarning = duplicateNameWarning || duplicateNumberWarning;

      if (isForFinish)
      {
        SuppressNavigationWarning = true;
        if (showWarning)
        {
          string title = InterfaceResources.SingleItemPage_WarningTitle;
          string content = string.Empty;
          // When both the name and the number are duplicates, the message reports only the name.
          if (duplicateNameWarning)
            content = string.Format(CultureInfo.InvariantCulture, InterfaceResources.SingleItemPage_WarningNameFormat, _item.Name);
          else
            content = string.Format(CultureInfo.InvariantCulture, InterfaceResources.SingleItemPage_WarningNumberFormat, _item.Number);
          // Runs when the warning page is confirmed. If show-again is unchecked, it turns off the
          // name option when the name clashed, or else the number option, and then saves the item.
          // The two GoBack calls leave the warning page and then this page.
          Action<bool, IAppNavigationService> callback = new Action<bool, IAppNavigationService>((showAgain, nav) =>
            {
              if (!showAgain)
              {
                string which = duplicateNameWarning ? "ShowItemNameWarning" : "ShowItemNumberWarning";
                PersistenceContainer.Options.DisableWarning(which);
              }

              DisableWorkInProgress();
              PersistenceContainer.Inventory.Save(_item);

              nav.GoBack();
              nav.GoBack();
            });

          Nav.Navigate(() => new WarningPage(title, content, callback));
        }

        return showWarning;
      }
      else
      {
        if (showWarning)
        {
          string title = InterfaceResources.SingleItemPage_WarningTitle;
          string content = string.Empty;
          if (duplicateNameWarning)
            content = string.Format(CultureInfo.InvariantCulture, InterfaceResources.SingleItemPage_WarningNameFormat, _item.Name);
          else
            content = string.Format(CultureInfo.InvariantCulture, InterfaceResources.SingleItemPage_WarningNumberFormat, _item.Number);
          // Raised before navigating to the warning page, as on the finish path.
          SuppressNavigationWarning = true;
          Action<bool, IAppNavigationService> callback = new Action<bool, IAppNavigationService>((showAgain, nav) =>
          {
            if (!showAgain)
            {
              string which = duplicateNameWarning ? "ShowItemNameWarning" : "ShowItemNumberWarning";
              PersistenceContainer.Options.DisableWarning(which);
            }

            DisableWorkInProgress();
            PersistenceContainer.Inventory.Save(_item);

            // after saving the item, turn off duplicate-checking.  If the item is
            // saved a second time, it will definitely create an issue
            _checkForWarnings = false;
            
            // One GoBack returns from the warning page to this page, which stays open after a
            // plain Save.
            nav.GoBack();
          });

          Nav.Navigate(() => new WarningPage(title, content, callback));
        }
        
        return showWarning;
      }
    }

    private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Any change marks the page as dirty and hides the reset banner.
      WillLoseDataOnNavigate = true;
      WorkInProgressGridVisibility = Visibility.Collapsed;

      // The three visibility properties depend on UseCostPlusMarkupAsUnitPrice, so they are raised
      // together when it changes.
      if (e.PropertyName == "UseCostPlusMarkupAsUnitPrice")
      {
        OnPropertyChanged(nameof(UnitPriceGridVisibility));
        OnPropertyChanged(nameof(MarkupGridVisibility));
        OnPropertyChanged(nameof(CostRequiredLabelVisibility));
      }
      else if (e.PropertyName == nameof(Item.TrackInventoryQuantity))
      {
        // only do this when unchecking track quantity box to
        // update the quantity status images
        if (!_item.TrackInventoryQuantity)
        {
          _item.TriggerPropertyChanged(nameof(InventoryItem.InventoryQuantity));
          _item.TriggerPropertyChanged(nameof(InventoryItem.LowStockQuantity));
        }
      }

      if (!_saveWorkInProgressData)
        return;

      // As on the customer page, a change to Id stops draft saving instead of writing a draft.
      if (e.PropertyName == nameof(Item.Id))
      {
        _saveWorkInProgressData = false;
      }
      else
      {
        PersistenceContainer.WorkInProgressPersistence.Save(Item);
      }
    }

    private void DisableWorkInProgress()
    {
      // Drafts of new items are deleted without a key; drafts of stored items are deleted by their
      // Id.
      if (Item.Id == 0)
        PersistenceContainer.WorkInProgressPersistence.Delete<InventoryItem>();
      else
        PersistenceContainer.WorkInProgressPersistence.Delete<InventoryItem>(Item.Id);
      _saveWorkInProgressData = false;
    }
    #endregion
  }
}
