/*
 * Holds the desktop interface's display preferences. These are background and foreground colors as
 * text for low-stock, out-of-stock and discontinued rows, a high-contrast switch, and three
 * warning toggles. Every setter raises PropertyChanged only when the value changes, so views can
 * bind to an instance directly. Equality and hashing cover every field, so a Copy compares equal
 * to its source until either is edited. The parameterless constructor turns all warnings on but
 * leaves every color null. Default also fills in the colors.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace Inventory.Common
{
	public sealed class WpfInterfaceOptions : INotifyPropertyChanged, IEquatable<WpfInterfaceOptions>
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public WpfInterfaceOptions()
		{
			this.ShowItemNameWarning = true;
			this.ShowItemNumberWarning = true;
			this.ShowTransactionAmountWarning = true;
		}

		public static WpfInterfaceOptions Default
		{
			get
			{
				// Builds a fresh instance on each read, so a caller may change the returned object
				// without affecting later reads of Default. The warning toggles come from the
				// constructor's defaults.
				return new WpfInterfaceOptions
				{
					LowStockBackgroundColorText = "#FF00FF",
					OutOfStockBackgroundColorText = "#E2725B",
					DiscontinuedBackgroundColorText = "#DBD7D2",
					LowStockForegroundColorText = "#000000",
					OutOfStockForegroundColorText = "#000000",
					DiscontinuedForegroundColorText = "#000000",
					HighContrast = false
				};
			}
		}

		private string _lowStockBackgroundColor;
		public string LowStockBackgroundColorText
		{
			get { return _lowStockBackgroundColor; }
			set
			{
				// String != compares contents, so assigning an equal string raises no notice. The
				// other color setters behave the same way.
				if (_lowStockBackgroundColor != value)
				{
					_lowStockBackgroundColor = value;
					this.OnPropertyChanged("LowStockBackgroundColorText");
				}
			}
		}

		private string _outOfStockBackgroundColor;
		public string OutOfStockBackgroundColorText
		{
			get { return _outOfStockBackgroundColor; }
			set
			{
				if (_outOfStockBackgroundColor != value)
				{
					_outOfStockBackgroundColor = value;
					this.OnPropertyChanged("OutOfStockBackgroundColorText");
				}
			}
		}

		private string _discontinuedBackgroundColor;
		public string DiscontinuedBackgroundColorText
		{
			get { return _discontinuedBackgroundColor; }
			set
			{
				if (_discontinuedBackgroundColor != value)
				{
					_discontinuedBackgroundColor = value;
					this.OnPropertyChanged("DiscontinuedBackgroundColorText");
				}
			}
		}

		private string _lowStockForegroundColor;
		public string LowStockForegroundColorText
		{
			get { return _lowStockForegroundColor; }
			set
			{
				if (_lowStockForegroundColor != value)
				{
					_lowStockForegroundColor = value;
					this.OnPropertyChanged("LowStockForegroundColorText");
				}
			}
		}

		private string _outOfStockForegroundColor;
		public string OutOfStockForegroundColorText
		{
			get { return _outOfStockForegroundColor; }
			set
			{
				if (_outOfStockForegroundColor != value)
				{
					_outOfStockForegroundColor = value;
					this.OnPropertyChanged("OutOfStockForegroundColorText");
				}
			}
		}

		private string _discontinuedForegroundColor;
		public string DiscontinuedForegroundColorText
		{
			get { return _discontinuedForegroundColor; }
			set
			{
				if (_discontinuedForegroundColor != value)
				{
					_discontinuedForegroundColor = value;
					this.OnPropertyChanged("DiscontinuedForegroundColorText");
				}
			}
		}

		private bool _highContrast;
		public bool HighContrast
		{
			get { return _highContrast; }
			set
			{
				if (_highContrast != value)
				{
					_highContrast = value;
					this.OnPropertyChanged("HighContrast");
				}
			}
		}

		private bool _showItemNameWarning;
		public bool ShowItemNameWarning
		{
			get { return _showItemNameWarning; }
			set
			{
				if (_showItemNameWarning != value)
				{
					_showItemNameWarning = value;
					this.OnPropertyChanged("ShowItemNameWarning");
				}
			}
		}

		private bool _showItemNumberWarning;
		public bool ShowItemNumberWarning
		{
			get { return _showItemNumberWarning; }
			set
			{
				if (_showItemNumberWarning != value)
				{
					_showItemNumberWarning = value;
					this.OnPropertyChanged("ShowItemNumberWarning");
				}
			}
		}

		private bool _showTransactionAmountWarning;
		public bool ShowTransactionAmountWarning
		{
			get { return _showTransactionAmountWarning; }
			set
			{
				if (_showTransactionAmountWarning != value)
				{
					_showTransactionAmountWarning = value;
					this.OnPropertyChanged("ShowTransactionAmountWarning");
				}
			}
		}

		public bool AllWarningsAreEnabled
		{
			// The non-short-circuit & evaluates all three flags and gives the same result as &&.
			// The individual warning setters never announce this property, so bindings to it
			// refresh only when EnableAllWarnings runs.
			get { return _showItemNameWarning & _showItemNumberWarning & _showTransactionAmountWarning; }
		}

		/// <summary>
		/// Goes through the setters, so bound views hear of each warning that changes, and of
		/// AllWarningsAreEnabled.
		/// </summary>
		public void EnableAllWarnings()
		{
			this.ShowItemNameWarning = true;
			this.ShowItemNumberWarning = true;
			this.ShowTransactionAmountWarning = true;
			// Raised even when all three flags were already true.
			this.OnPropertyChanged("AllWarningsAreEnabled");
		}

		private void OnPropertyChanged(string name)
		{
			// Copying the delegate to a local first keeps a concurrent unsubscribe from turning
			// the null check stale.
			var handler = Volatile.Read(ref this.PropertyChanged);
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as WpfInterfaceOptions);
		}

		public bool Equals(WpfInterfaceOptions other)
		{
			if (other == null)
			{
				return false;
			}

			// Compares backing fields directly, so no getters run. String == compares by value and
			// treats two nulls as equal.
			return _lowStockBackgroundColor == other._lowStockBackgroundColor
				&& _outOfStockBackgroundColor == other._outOfStockBackgroundColor
				&& _discontinuedBackgroundColor == other._discontinuedBackgroundColor
				&& _lowStockForegroundColor == other._lowStockForegroundColor
				&& _outOfStockForegroundColor == other._outOfStockForegroundColor
				&& _discontinuedForegroundColor == other._discontinuedForegroundColor
				&& _highContrast == other._highContrast
				&& _showItemNameWarning == other._showItemNameWarning
				&& _showItemNumberWarning == other._showItemNumberWarning
				&& _showTransactionAmountWarning == other._showTransactionAmountWarning;
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Folds each field into a running value by multiplying by 23 and adding, from a
				// seed of 19. The unchecked block lets overflow wrap instead of throwing.
				int result = 19;

				// Null colors are skipped rather than hashed. Equal instances have the same nulls,
				// so they still hash alike.
				if (_lowStockBackgroundColor != null)
				{
					result = result * 23 + _lowStockBackgroundColor.GetHashCode();
				}

				if (_outOfStockBackgroundColor != null)
				{
					result = result * 23 + _outOfStockBackgroundColor.GetHashCode();
				}

				if (_discontinuedBackgroundColor != null)
				{
					result = result * 23 + _discontinuedBackgroundColor.GetHashCode();
				}

				if (_lowStockForegroundColor != null)
				{
					result = result * 23 + _lowStockForegroundColor.GetHashCode();
				}

				if (_outOfStockForegroundColor != null)
				{
					result = result * 23 + _outOfStockForegroundColor.GetHashCode();
				}

				if (_discontinuedForegroundColor != null)
				{
					result = result * 23 + _discontinuedForegroundColor.GetHashCode();
				}

				// Every field feeds the hash, so an instance held as a dictionary key or set
				// member must not be changed while stored.
				result = result * 23 + _highContrast.GetHashCode();
				result = result * 23 + _showItemNameWarning.GetHashCode();
				result = result * 23 + _showItemNumberWarning.GetHashCode();
				result = result * 23 + _showTransactionAmountWarning.GetHashCode();

				return result;
			}
		}

		public static bool operator ==(WpfInterfaceOptions lhs, WpfInterfaceOptions rhs)
		{
			// Reference-equal operands, including two nulls, are equal without calling Equals. One
			// null against an instance is unequal.
			if (object.ReferenceEquals(lhs, rhs))
			{
				return true;
			}

			if (object.ReferenceEquals(lhs, null) || object.ReferenceEquals(rhs, null))
			{
				return false;
			}

			return lhs.Equals(rhs);
		}

		public static bool operator !=(WpfInterfaceOptions lhs, WpfInterfaceOptions rhs)
		{
			return !(lhs == rhs);
		}

		public WpfInterfaceOptions Copy()
		{
			// Fills the new instance through its setters. It has no subscribers yet, so the
			// notices raised go unheard. String references are shared, which is harmless because
			// strings are immutable. The result compares equal to this instance.
			return new WpfInterfaceOptions
			{
				 LowStockBackgroundColorText = this.LowStockBackgroundColorText
				,LowStockForegroundColorText = this.LowStockForegroundColorText
				,OutOfStockBackgroundColorText = this.OutOfStockBackgroundColorText
				,OutOfStockForegroundColorText = this.OutOfStockForegroundColorText
				,DiscontinuedBackgroundColorText = this.DiscontinuedBackgroundColorText
				,DiscontinuedForegroundColorText = this.DiscontinuedForegroundColorText
				,HighContrast = this.HighContrast
				,ShowItemNameWarning = this.ShowItemNameWarning
				,ShowItemNumberWarning = this.ShowItemNumberWarning
				,ShowTransactionAmountWarning = this.ShowTransactionAmountWarning
			};
		}
	}
}
