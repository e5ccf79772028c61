// Stand-in for KSMVVM.WPF (the author's own MVVM library, served by no registry): only what this
// program calls.
using System.ComponentModel;

namespace KSMVVM.WPF.ViewModel
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for a named property.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
