namespace Inventory.Program
{
    using System;
    using KSMVVM.WPF;
    using ViewModel;

    /// <summary>
    /// Asks whether to go on despite a warning; on Continue the caller's callback does the work.
    /// </summary>
    public partial class WarningPage : BasePage
    {
        private WarningViewModel _model;

        public WarningPage(string title, string content, Action<bool, IAppNavigationService> onAccept)
        {
            this.InitializeComponent();

            this.Title = title;
            this.contentBlock.Text = content;
            this._model = new WarningViewModel(new PageNavigationService(this), onAccept);
            this.DataContext = this._model;
        }

        public override bool WillLoseDataOnNavigate
        {
            get { return this._model.WillLoseDataOnNavigate; }
            set { this._model.WillLoseDataOnNavigate = value; }
        }
    }
}
