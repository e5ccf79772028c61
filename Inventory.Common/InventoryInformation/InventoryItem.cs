/*
 * Models one inventory item whose setters raise change notifications only when a value actually
 * differs. Unit price is either entered directly or, in cost-plus-markup mode, derived from Cost
 * and MarkupPercentage. In that mode the Cost, MarkupPercentage and mode setters keep the price in
 * step by writing the backing field and raising UnitPrice themselves. Status is computed from the
 * discontinued, tracking and quantity fields rather than stored. Equality compares every field,
 * while hashing uses Id alone.
 */
namespace Inventory.Common.InventoryInformation {
    using System;
    using System.ComponentModel.DataAnnotations;

    using Resources;

    public sealed class InventoryItem : BaseItem, IEquatable<InventoryItem> {
        string _description;
        decimal _unitPrice;
        decimal? _cost;
        decimal? _markupPercentage;

        bool _isDiscontinued;
        bool _useCostPlusMarkupAsUnitPrice;

        bool _trackInventoryQuantity;
        long _inventoryQuantity;
        long _lowStockQuantity;

        bool _taxExemptByDefault;

        DateTime? _lastModified;

        public InventoryItem() {
        }

        [Display(Name = "Common_Description", ResourceType = typeof(NameResources))]
        public string Description {
            get { return _description; }
            set {
                if (!string.Equals(_description, value)) {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        [Display(Name = "BaseItem_UnitPrice", ResourceType = typeof(NameResources))]
        public override decimal UnitPrice {
            get { return _unitPrice; }
            set {
                // While cost-plus-markup mode is on, assignments are ignored without notice, so
                // the derived price cannot be overwritten; turn the mode off first to set a price
                // by hand.
                if (_unitPrice != value && !_useCostPlusMarkupAsUnitPrice) {
                    _unitPrice = value;
                    OnPropertyChanged("UnitPrice");
                }
            }
        }

        [DataAnnotations.RequiredIfPropertyIsTrue("UseCostPlusMarkupAsUnitPrice", ErrorMessageResourceName = "CostRequired", ErrorMessageResourceType = typeof(ErrorResources))]
        [Display(Name = "InventoryItem_Cost", ResourceType = typeof(NameResources))]
        public decimal? Cost {
            get { return _cost; }
            set {
                if (_cost != value) {
                    _cost = value;
                    OnPropertyChanged("Cost");

                    // Writes _unitPrice directly because the UnitPrice setter would reject the
                    // change in this mode; for example cost 10 with markup 0.25 gives 12.50.
                    if (_useCostPlusMarkupAsUnitPrice) {
                        _unitPrice = CalculateCostPlusMarkup(_cost, _markupPercentage);
                        OnPropertyChanged("UnitPrice");
                    }
                }
            }
        }

        /// <summary>
        /// The markup is a fraction, not a whole percent: 0.25 means 25 percent, since
        /// CalculateCostPlusMarkup multiplies cost by it directly.
        /// </summary>
        [DataAnnotations.RequiredIfPropertyIsTrue("UseCostPlusMarkupAsUnitPrice", ErrorMessageResourceName = "MarkupRequired", ErrorMessageResourceType = typeof(ErrorResources))]
        [Display(Name = "InventoryItem_MarkupPercentage", ResourceType = typeof(NameResources))]
        [Range(typeof(decimal), "0", "1", ErrorMessageResourceName = "MarkupPercentageOutOfRange", ErrorMessageResourceType = typeof(ErrorResources))]
        public decimal? MarkupPercentage {
            get { return _markupPercentage; }
            set {
                if (_markupPercentage != value) {
                    _markupPercentage = value;
                    OnPropertyChanged("MarkupPercentage");

                    // Same recalculation as in Cost, so changing either input keeps the derived
                    // price current.
                    if (_useCostPlusMarkupAsUnitPrice) {
                        _unitPrice = CalculateCostPlusMarkup(_cost, _markupPercentage);
                        OnPropertyChanged("UnitPrice");
                    }
                }
            }
        }

        [Display(Name = "InventoryItem_UseCostPlusMarkupAsUnitPrice", ResourceType = typeof(NameResources))]
        public bool UseCostPlusMarkupAsUnitPrice {
            get { return _useCostPlusMarkupAsUnitPrice; }
            set {
                if (_useCostPlusMarkupAsUnitPrice != value) {
                    _useCostPlusMarkupAsUnitPrice = value;
                    OnPropertyChanged("UseCostPlusMarkupAsUnitPrice");
                    // Turning the mode on replaces a null cost or markup with zero so both hold
                    // values, then computes the price at once; cost 8 with no markup gives 8 + 8 ×
                    // 0 = 8.
                    if (value) {
                        _cost = _cost ?? decimal.Zero;
                        _markupPercentage = _markupPercentage ?? decimal.Zero;

                        _unitPrice = CalculateCostPlusMarkup(_cost, _markupPercentage);
                    } else {
                        // Turning the mode off resets the price to zero and clears the markup but
                        // keeps Cost, so a unit price has to be entered again.
                        _unitPrice = decimal.Zero;
                        _markupPercentage = null;
                    }

                    // All three notifications are raised because the backing fields were written
                    // directly above, bypassing the setters that would announce them; Cost may
                    // have changed from null to zero.
                    OnPropertyChanged("UnitPrice");
                    OnPropertyChanged("Cost");
                    OnPropertyChanged("MarkupPercentage");
                }
            }
        }

        [Display(Name = "InventoryItem_IsDiscontinued", ResourceType = typeof(NameResources))]
        public bool IsDiscontinued {
            get { return _isDiscontinued; }
            set {
                if (_isDiscontinued != value) {
                    _isDiscontinued = value;
                    OnPropertyChanged("IsDiscontinued");
                }
            }
        }

        [Display(Name = "InventoryItem_InventoryQuantity", ResourceType = typeof(NameResources))]
        public long InventoryQuantity {
            get { return _inventoryQuantity; }
            set {
                if (_inventoryQuantity != value) {
                    _inventoryQuantity = value;
                    OnPropertyChanged("InventoryQuantity");
                }
            }
        }

        /// <summary>
        /// Yields null when quantities are not tracked, so a display shows no number instead of a
        /// count; it shares the InventoryQuantity label and raises no change notification of its
        /// own.
        /// </summary>
        [Display(Name = "InventoryItem_InventoryQuantity", ResourceType = typeof(NameResources))]
        public long? DisplayQuantity => TrackInventoryQuantity ? (long?)InventoryQuantity : null;

        /// <summary>
        /// The range applies only when the item is validated against its annotations; the setter
        /// itself accepts negative values.
        /// </summary>
        [Range(0, long.MaxValue, ErrorMessageResourceName = "LowStockOutOfRange", ErrorMessageResourceType = typeof(ErrorResources))]
        [Display(Name = "InventoryItem_LowStockQuantity", ResourceType = typeof(NameResources))]
        public long LowStockQuantity {
            get { return _lowStockQuantity; }
            set {
                if (_lowStockQuantity != value) {
                    _lowStockQuantity = value;
                    OnPropertyChanged("LowStockQuantity");
                }
            }
        }

        [Display(Name = "InventoryItem_TrackInventoryQuantity", ResourceType = typeof(NameResources))]
        public bool TrackInventoryQuantity {
            get { return _trackInventoryQuantity; }
            set {
                if (_trackInventoryQuantity != value) {
                    _trackInventoryQuantity = value;
                    OnPropertyChanged("TrackInventoryQuantity");
                }
            }
        }

        [Display(Name = "InventoryItem_TaxExemptByDefault", ResourceType = typeof(NameResources))]
        public bool TaxExemptByDefault {
            get { return _taxExemptByDefault; }
            set {
                if (_taxExemptByDefault != value) {
                    _taxExemptByDefault = value;
                    OnPropertyChanged("TaxExemptByDefault");
                }
            }
        }

        [Display(Name = "InventoryItem_LastModified", ResourceType = typeof(NameResources))]
        public DateTime? LastModified {
            get { return _lastModified; }
            set {
                if (_lastModified != value) {
                    _lastModified = value;
                    OnPropertyChanged("LastModified");
                }
            }
        }

        [Display(Name = "InventoryItem_Status", ResourceType = typeof(NameResources))]
        public InventoryItemStatus Status {
            // Checks run in priority order, so a discontinued item reports Discontinued even when
            // out of stock. With tracking on, quantity 0 or less is OutOfStock; quantity 5 with
            // low-stock 6 is LowStock, but with low-stock 5 it is InStock because the comparison
            // is strict.
            get {
                if (IsDiscontinued)
                    return InventoryItemStatus.Discontinued;

                if (!TrackInventoryQuantity)
                    return InventoryItemStatus.NotApplicable;

                if (InventoryQuantity <= 0)
                    return InventoryItemStatus.OutOfStock;

                if (LowStockQuantity > InventoryQuantity)
                    return InventoryItemStatus.LowStock;

                return InventoryItemStatus.InStock;
            }
        }

        public override bool Equals(object obj) {
            return Equals(obj as InventoryItem);
        }

        public bool Equals(InventoryItem other) {
            if (other == null)
                return false;

            // Compares every field including LastModified, so copies differing only in their
            // modification time are unequal.
            return Id == other.Id
                && string.Equals(Name, other.Name)
                && string.Equals(Number, other.Number)
                && Category == other.Category
                && string.Equals(_description, other._description)
                && _unitPrice == other._unitPrice
                && _cost == other._cost
                && _markupPercentage == other._markupPercentage
                && _isDiscontinued == other._isDiscontinued
                && _useCostPlusMarkupAsUnitPrice == other._useCostPlusMarkupAsUnitPrice
                && _trackInventoryQuantity == other._trackInventoryQuantity
                && _inventoryQuantity == other._inventoryQuantity
                && _lowStockQuantity == other._lowStockQuantity
                && _taxExemptByDefault == other._taxExemptByDefault
                && _lastModified == other._lastModified;
        }

        /// <summary>
        /// Hashes Id alone, which stays consistent with Equals since equal items share an Id;
        /// changing Id after the item is placed in a hash-based collection changes its hash.
        /// </summary>
        public override int GetHashCode() {
            return Id.GetHashCode();
        }

        public static bool operator ==(InventoryItem lhs, InventoryItem rhs) {
            // The reference check covers both-null and same-instance cases; the object casts keep
            // the null checks from calling this operator again.
            if (ReferenceEquals(lhs, rhs))
                return true;

            if (((object)lhs == null) || ((object)rhs == null))
                return false;

            return lhs.Equals(rhs);
        }

        public static bool operator !=(InventoryItem lhs, InventoryItem rhs) {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Returns zero when either input is missing; otherwise cost times (1 + markup), e.g. cost
        /// 20 with markup 0.1 gives 22.
        /// </summary>
        static decimal CalculateCostPlusMarkup(decimal? cost, decimal? markupPercentage) {
            if (!cost.HasValue || !markupPercentage.HasValue) {
                return decimal.Zero;
            }

            return cost.Value + (cost.Value * markupPercentage.Value);
        }
    }
}
