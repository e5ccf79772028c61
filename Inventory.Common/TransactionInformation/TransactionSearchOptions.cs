/*
 * Holds the filters for a transaction search: an optional customer, page size, whether hidden
 * entries are shown, and an optional date range. Every setter raises PropertyChanged only when the
 * stored value actually changes. The two static factories return an instance with no dates, hidden
 * entries off and the page size taken from the program options; one of them also sets the
 * customer. When both dates are set, the date setters keep FromDate no later than ToDate by
 * swapping the values. Copy, Equals and GetHashCode all work over the same five fields.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace Inventory.Common.TransactionInformation
{
    public sealed class TransactionSearchOptions : INotifyPropertyChanged, IEquatable<TransactionSearchOptions>
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Fields

        private long _itemsPerPage;
        private long _customerId;
        private bool _showHidden;
        private DateTime? _fromDate;
        private DateTime? _toDate;

        #endregion

        #region Properties

        public static DateTime DefaultFromDate => DateTime.MinValue;

        public static DateTime DefaultToDate => DateTime.MaxValue;

        #endregion

        #region Public Methods

        public static TransactionSearchOptions DefaultFrom(PrimaryProgramOptions options)
        {
            return new TransactionSearchOptions
            {
                FromDate = null,
                ToDate = null,
                ShowHidden = false,
                ItemsPerPage = options.SearchItemsPerPage
            };
        }

        public static TransactionSearchOptions CustomerDefaultFrom(PrimaryProgramOptions options, long customerId)
        {
            return new TransactionSearchOptions(customerId)
            {
                FromDate = null,
                ToDate = null,
                ShowHidden = false,
                ItemsPerPage = options.SearchItemsPerPage
            };
        }

        #endregion

        #region Constructors

        public TransactionSearchOptions()
        {
        }

        public TransactionSearchOptions(long customerId)
            : this()
        {
            CustomerId = customerId;
        }

        #endregion

        #region Public Properties

        public long CustomerId
        {
            get
            {
                return _customerId;
            }
            set
            {
                // Assigning the value already held is silent, so bound listeners see no redundant
                // notifications.
                if (_customerId != value)
                {
                    _customerId = value;
                    OnPropertyChanged("CustomerId");
                }
            }
        }

        /// <summary>
        /// A customer id of 0 means no customer filter. The parameterless constructor and
        /// DefaultFrom leave the id at 0.
        /// </summary>
        public bool SpecifiesCustomerId
        {
            get { return _customerId != 0; }
        }

        public long ItemsPerPage
        {
            get
            {
                return _itemsPerPage;
            }
            set
            {
                if (_itemsPerPage != value)
                {
                    _itemsPerPage = value;
                    OnPropertyChanged("ItemsPerPage");
                }
            }
        }

        public bool ShowHidden
        {
            get
            {
                return _showHidden;
            }
            set
            {
                if (_showHidden != value)
                {
                    _showHidden = value;
                    OnPropertyChanged("ShowHidden");
                }
            }
        }

        public DateTime? FromDate
        {
            get
            {
                return _fromDate;
            }
            set
            {
                // The lifted comparison is false when either side is null, so with no ToDate any
                // FromDate is accepted. If ToDate holds day 5 and FromDate is set to day 10,
                // FromDate becomes day 5 and ToDate becomes day 10, and both events fire.
                if (value > _toDate)
                {
                    _fromDate = _toDate;
                    _toDate = value;
                    OnPropertyChanged("FromDate");
                    OnPropertyChanged("ToDate");
                }
                else if (_fromDate != value)
                {
                    _fromDate = value;
                    OnPropertyChanged("FromDate");
                }
            }
        }

        public DateTime? ToDate
        {
            get
            {
                return _toDate;
            }
            set
            {
                // This mirrors the FromDate setter. If FromDate holds day 10 and ToDate is set to
                // day 5, ToDate becomes day 10 and FromDate becomes day 5. A null on either side
                // skips the swap.
                if (value < _fromDate)
                {
                    _toDate = _fromDate;
                    _fromDate = value;
                    OnPropertyChanged("FromDate");
                    OnPropertyChanged("ToDate");
                }
                else if (_toDate != value)
                {
                    _toDate = value;
                    OnPropertyChanged("ToDate");
                }
            }
        }

        #endregion

        /// <summary>
        /// Values go through the setters with FromDate before ToDate, while the new instance's
        /// ToDate is still null. Its FromDate is therefore taken as is. Because the source's dates
        /// are not inverted, setting ToDate causes no swap, and the copy equals the source.
        /// </summary>
        public TransactionSearchOptions Copy()
        {
            return new TransactionSearchOptions
            {
                CustomerId = _customerId,
                ItemsPerPage = _itemsPerPage,
                ShowHidden = _showHidden,
                FromDate = _fromDate,
                ToDate = _toDate
            };
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TransactionSearchOptions);
        }

        public bool Equals(TransactionSearchOptions other)
        {
            // The cast selects the overloaded == operator, which tests references before calling
            // Equals, so this null check does not recurse.
            if (other == (TransactionSearchOptions) null)
            {
                return false;
            }

            return _customerId == other._customerId && _itemsPerPage == other._itemsPerPage &&
                _showHidden == other._showHidden && _fromDate == other._fromDate && _toDate == other._toDate;
        }

        public override int GetHashCode()
        {
            // Null dates add nothing to the hash. Equal instances compare these same fields, so
            // they still hash alike.
            int hash = 19;
            hash = 23 * hash + _itemsPerPage.GetHashCode();
            hash = 23 * hash + _showHidden.GetHashCode();
            hash = 23 * hash + _customerId.GetHashCode();

            if(_fromDate.HasValue)
            {
                hash = 23 * hash + _fromDate.GetHashCode();
            }

            if (_toDate.HasValue)
            {
                hash = 23 * hash + _toDate.GetHashCode();
            }

            return hash;
        }

        public static bool operator ==(TransactionSearchOptions lhs, TransactionSearchOptions rhs)
        {
            // This also covers both sides being null, which counts as equal.
            if(ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            if(ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
            {
                return false;
            }

            return lhs.Equals(rhs);
        }

        public static bool operator !=(TransactionSearchOptions lhs, TransactionSearchOptions rhs)
        {
            return !(lhs == rhs);
        }

        private void OnPropertyChanged(string name)
        {
            // Reading the delegate once into a local means an unsubscribe on another thread,
            // between the null check and the call, cannot leave a null delegate to invoke.
            var eh = Volatile.Read(ref PropertyChanged);
            eh?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
