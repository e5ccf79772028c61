/*
 * Keeps the program's main settings as properties that raise PropertyChanged only when a value
 * really changes. The Range attributes take effect only when the object is run through a
 * data-annotation validator, such as the ObjectExtensions methods; the setters themselves accept
 * any value. Six read-only properties are computed from stored fields, so the setter of each such
 * field also raises the computed property's name. The default template paths are constants shared
 * by the constructor and the IsUsingCustom checks. Copy gives a separate instance with every
 * stored setting and no subscribers.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using Inventory.Common.Resources;

namespace Inventory.Common
{
	/// <summary>
	/// The program's main settings, saved to the options file by XmlSerializer. A new instance
	/// holds the defaults, so settings missing from an older options file keep them.
	/// </summary>
	public sealed class PrimaryProgramOptions : INotifyPropertyChanged
	{
		/// <summary>
		/// These relative paths are both the constructor's defaults and the values the
		/// IsUsingCustom properties compare against, so changing one here changes both.
		/// </summary>
		private const string DefaultInvoiceFormatFileName = "Content\\Order Format.xaml";
		private const string DefaultOrderSpilloverFileName = "Content\\Order Continued Format.xaml";
		private const string DefaultStatementFormatFileName = "Content\\Statement Format.xaml";
		private const string DefaultStatementSpilloverFileName = "Content\\Statement Continued Format.xaml";

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Fields not set here keep the type's defaults: DefaultSalesTax 0, UseProxyServer false
		/// and ProxyAddress null. The string settings that are set start as empty text rather than
		/// null.
		/// </summary>
		public PrimaryProgramOptions()
		{
			_companyName = string.Empty;
			_roundingType = RoundingType.RoundUp;
			_trackInventoryQuantities = true;
			_searchItemsPerPage = 25;
			_showFirstRun = true;
			_updateNotificationEnabled = true;
			_proxyPort = 8080;
			_nextOrderNumber = string.Empty;
			_nextPaymentNumber = string.Empty;
			_invoiceFormatFileName = DefaultInvoiceFormatFileName;
			_orderSpilloverFileName = DefaultOrderSpilloverFileName;
			_statementFormatFileName = DefaultStatementFormatFileName;
			_statementSpilloverFileName = DefaultStatementSpilloverFileName;
			_statementSortDirection = ListSortDirection.Ascending;
		}

		/// <summary>
		/// Builds a fresh instance on every read, so callers never share or change one set of
		/// defaults.
		/// </summary>
		public static PrimaryProgramOptions Default
		{
			get { return new PrimaryProgramOptions(); }
		}

		private string _companyName;
		[Display(Name = "Options_CompanyName", ResourceType = typeof(NameResources))]
		public string CompanyName
		{
			get { return _companyName; }
			set
			{
				// Comparison is ordinal, so changing only the letter case, as in "acme" to "Acme",
				// counts as a change and raises the event.
				if (!string.Equals(_companyName, value, StringComparison.Ordinal))
				{
					_companyName = value;
					this.OnPropertyChanged("CompanyName");
				}
			}
		}

		private decimal _defaultSalesTax;
		/// <summary>
		/// The attribute lets 0 through 1 inclusive pass, so 1.5 fails validation, while 0 and 1
		/// pass.
		/// </summary>
		[Display(Name = "Options_DefaultSalesTax", ResourceType = typeof(NameResources))]
		[Range(typeof(decimal), "0", "1")]
		public decimal DefaultSalesTax
		{
			get { return _defaultSalesTax; }
			set
			{
				if (_defaultSalesTax != value)
				{
					_defaultSalesTax = value;
					this.OnPropertyChanged("DefaultSalesTax");
				}
			}
		}

		private RoundingType _roundingType;
		/// <summary>
		/// The enum is cast to int for the range, so any value whose number lies between those of
		/// RoundUp and RoundUpHalf passes, and a number outside them that was cast into the enum
		/// fails.
		/// </summary>
		[Display(Name = "Options_RoundingType", ResourceType = typeof(NameResources))]
		[Range((int)RoundingType.RoundUp, (int)RoundingType.RoundUpHalf)]
		public RoundingType RoundingType
		{
			get { return _roundingType; }
			set
			{
				if (_roundingType != value)
				{
					_roundingType = value;
					this.OnPropertyChanged("RoundingType");
				}
			}
		}

		private bool _trackInventoryQuantities;
		[Display(Name = "Options_TrackInventoryQuantities", ResourceType = typeof(NameResources))]
		public bool TrackInventoryQuantities
		{
			get { return _trackInventoryQuantities; }
			set
			{
				if (_trackInventoryQuantities != value)
				{
					_trackInventoryQuantities = value;
					this.OnPropertyChanged("TrackInventoryQuantities");
				}
			}
		}

		private int _searchItemsPerPage;
		/// <summary>
		/// Zero or a negative page size fails validation; the default is 25.
		/// </summary>
		[Display(Name = "Options_SearchItemsPerPage", ResourceType = typeof(NameResources))]
		[Range(1, int.MaxValue)]
		public int SearchItemsPerPage
		{
			get { return _searchItemsPerPage; }
			set
			{
				if (_searchItemsPerPage != value)
				{
					_searchItemsPerPage = value;
					this.OnPropertyChanged("SearchItemsPerPage");
				}
			}
		}

		private bool _showFirstRun;
		public bool ShowFirstRun
		{
			get { return _showFirstRun; }
			set
			{
				if (_showFirstRun != value)
				{
					_showFirstRun = value;
					this.OnPropertyChanged("ShowFirstRun");
				}
			}
		}

		private bool _updateNotificationEnabled;
		[Display(Name = "Options_UpdateNotificationEnabled", ResourceType = typeof(NameResources))]
		public bool UpdateNotificationEnabled
		{
			get { return _updateNotificationEnabled; }
			set
			{
				if (_updateNotificationEnabled != value)
				{
					_updateNotificationEnabled = value;
					this.OnPropertyChanged("UpdateNotificationEnabled");
				}
			}
		}

		private bool _useProxyServer;
		public bool UseProxyServer
		{
			get { return _useProxyServer; }
			set
			{
				if (_useProxyServer != value)
				{
					_useProxyServer = value;
					this.OnPropertyChanged("UseProxyServer");
				}
			}
		}

		private string _proxyAddress;
		public string ProxyAddress
		{
			get { return _proxyAddress; }
			set
			{
				if (!string.Equals(_proxyAddress, value, StringComparison.Ordinal))
				{
					_proxyAddress = value;
					this.OnPropertyChanged("ProxyAddress");
				}
			}
		}

		private int _proxyPort;
		/// <summary>
		/// The default 8080 lies inside this range.
		/// </summary>
		[Range(0, 65535)]
		public int ProxyPort
		{
			get { return _proxyPort; }
			set
			{
				if (_proxyPort != value)
				{
					_proxyPort = value;
					this.OnPropertyChanged("ProxyPort");
				}
			}
		}

		private string _nextOrderNumber;
		public string NextOrderNumber
		{
			get { return _nextOrderNumber; }
			set
			{
				if (!string.Equals(_nextOrderNumber, value, StringComparison.Ordinal))
				{
					_nextOrderNumber = value;
					// HasNextOrderNumber is computed from this field, so it is raised here too.
					// Without that, anything bound to it would keep showing the old answer.
					this.OnPropertyChanged("NextOrderNumber");
					this.OnPropertyChanged("HasNextOrderNumber");
				}
			}
		}

		private string _nextPaymentNumber;
		public string NextPaymentNumber
		{
			get { return _nextPaymentNumber; }
			set
			{
				if (!string.Equals(_nextPaymentNumber, value, StringComparison.Ordinal))
				{
					_nextPaymentNumber = value;
					this.OnPropertyChanged("NextPaymentNumber");
					this.OnPropertyChanged("HasNextPaymentNumber");
				}
			}
		}

		private string _invoiceFormatFileName;
		[Display(Name = "Options_InvoiceFormatFileName", ResourceType = typeof(NameResources))]
		public string InvoiceFormatFileName
		{
			get { return _invoiceFormatFileName; }
			set
			{
				if (!string.Equals(_invoiceFormatFileName, value, StringComparison.Ordinal))
				{
					_invoiceFormatFileName = value;
					this.OnPropertyChanged("InvoiceFormatFileName");
					// IsUsingCustomOrderFormat depends on this field, so its change is announced
					// together with the file name.
					this.OnPropertyChanged("IsUsingCustomOrderFormat");
				}
			}
		}

		private string _orderSpilloverFileName;
		public string OrderSpilloverFileName
		{
			get { return _orderSpilloverFileName; }
			set
			{
				if (!string.Equals(_orderSpilloverFileName, value, StringComparison.Ordinal))
				{
					_orderSpilloverFileName = value;
					this.OnPropertyChanged("OrderSpilloverFileName");
					this.OnPropertyChanged("IsUsingCustomOrderSpilloverFormat");
				}
			}
		}

		private string _statementFormatFileName;
		public string StatementFormatFileName
		{
			get { return _statementFormatFileName; }
			set
			{
				if (!string.Equals(_statementFormatFileName, value, StringComparison.Ordinal))
				{
					_statementFormatFileName = value;
					this.OnPropertyChanged("StatementFormatFileName");
					this.OnPropertyChanged("IsUsingCustomStatementFormat");
				}
			}
		}

		private string _statementSpilloverFileName;
		public string StatementSpilloverFileName
		{
			get { return _statementSpilloverFileName; }
			set
			{
				if (!string.Equals(_statementSpilloverFileName, value, StringComparison.Ordinal))
				{
					_statementSpilloverFileName = value;
					this.OnPropertyChanged("StatementSpilloverFileName");
					this.OnPropertyChanged("IsUsingCustomStatementSpilloverFormat");
				}
			}
		}

		private ListSortDirection _statementSortDirection;
		public ListSortDirection StatementSortDirection
		{
			get { return _statementSortDirection; }
			set
			{
				if (_statementSortDirection != value)
				{
					_statementSortDirection = value;
					this.OnPropertyChanged("StatementSortDirection");
				}
			}
		}

		/// <summary>
		/// Null, empty or whitespace-only text gives false. For example, "  " gives false and
		/// "A100" gives true. The constructor's empty string therefore starts this as false.
		/// </summary>
		public bool HasNextOrderNumber
		{
			get { return !string.IsNullOrWhiteSpace(_nextOrderNumber); }
		}

		public bool HasNextPaymentNumber
		{
			get { return !string.IsNullOrWhiteSpace(_nextPaymentNumber); }
		}

		/// <summary>
		/// The comparison ignores case, so "content\order format.xaml" still counts as the default.
		/// Any other text, including null, counts as custom.
		/// </summary>
		public bool IsUsingCustomOrderFormat
		{
			get { return !string.Equals(_invoiceFormatFileName, DefaultInvoiceFormatFileName, StringComparison.OrdinalIgnoreCase); }
		}

		public bool IsUsingCustomOrderSpilloverFormat
		{
			get { return !string.Equals(_orderSpilloverFileName, DefaultOrderSpilloverFileName, StringComparison.OrdinalIgnoreCase); }
		}

		public bool IsUsingCustomStatementFormat
		{
			get { return !string.Equals(_statementFormatFileName, DefaultStatementFormatFileName, StringComparison.OrdinalIgnoreCase); }
		}

		public bool IsUsingCustomStatementSpilloverFormat
		{
			get { return !string.Equals(_statementSpilloverFileName, DefaultStatementSpilloverFileName, StringComparison.OrdinalIgnoreCase); }
		}

		private void OnPropertyChanged(string name)
		{
			// The delegate is read once into a local, so a handler removed on another thread
			// between the null check and the call can't leave a null to invoke.
			var handler = Volatile.Read(ref this.PropertyChanged);
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		/// <summary>
		/// All seventeen stored settings pass through the setters of a new instance. That instance
		/// has no subscribers yet, so no events fire. The computed properties follow from the
		/// copied fields. Later edits to either object leave the other unchanged, and handlers
		/// attached to the original are not carried over.
		/// </summary>
		public PrimaryProgramOptions Copy()
		{
			return new PrimaryProgramOptions
			{
				 CompanyName = this.CompanyName
				,DefaultSalesTax = this.DefaultSalesTax
				,RoundingType = this.RoundingType
				,TrackInventoryQuantities = this.TrackInventoryQuantities
				,SearchItemsPerPage = this.SearchItemsPerPage
				,ShowFirstRun = this.ShowFirstRun
				,UpdateNotificationEnabled = this.UpdateNotificationEnabled
				,UseProxyServer = this.UseProxyServer
				,ProxyAddress = this.ProxyAddress
				,ProxyPort = this.ProxyPort
				,NextOrderNumber = this.NextOrderNumber
				,NextPaymentNumber = this.NextPaymentNumber
				,InvoiceFormatFileName = this.InvoiceFormatFileName
				,OrderSpilloverFileName = this.OrderSpilloverFileName
				,StatementFormatFileName = this.StatementFormatFileName
				,StatementSpilloverFileName = this.StatementSpilloverFileName
				,StatementSortDirection = this.StatementSortDirection
			};
		}
	}
}
