/*
 * Hosts a WPF page whose state lives in an OptionsViewModel created once the page loads and used
 * as its binding data context. The two navigation-warning flags pass straight through to that
 * model, and validity comes from WPF binding errors on two text boxes.
 */
using Inventory.Common;
using Inventory.Program.ViewModel;
using Inventory.UI;
using KSMVVM.WPF;
using System.Windows;
using System.Windows.Controls;

namespace Inventory.Program {
    public partial class OptionsPage : BasePage, IValidatablePage {
        private OptionsViewModel _model;

        public OptionsPage() {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e) {
            _model = new OptionsViewModel(new PageNavigationService(this), this);
            DataContext = _model;
        }

        /// <summary>
        /// Reading or setting these flags needs Page_Loaded to have run first, because _model is
        /// null until then.
        /// </summary>
        public override bool WillLoseDataOnNavigate {
            get { return _model.WillLoseDataOnNavigate; }
            set { _model.WillLoseDataOnNavigate = value; }
        }

        public override bool SuppressNavigationWarning {
            get { return _model.SuppressNavigationWarning; }
            set { _model.SuppressNavigationWarning = value; }
        }

        /// <summary>
        /// True only when neither the sales tax box nor the proxy port box has a binding validation
        /// error.
        /// </summary>
        public bool IsPageValid {
            get {
                return !Validation.GetHasError(salesTaxTextBox) &&
                       !Validation.GetHasError(proxyPortTextBox);
            }
        }
    }
}
