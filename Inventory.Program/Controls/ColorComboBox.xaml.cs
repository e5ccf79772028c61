using System.Windows;

using System.Windows.Media;
using Inventory.Program.Utility;
using Inventory.Program.Resources;
using System.Windows.Controls;

namespace Inventory.Program.Controls
{
    /// <summary>
    /// Interaction logic for ColorComboBox.xaml
    /// </summary>
    public partial class ColorComboBox : UserControl
    {
        /// <summary>
        /// Two-way binding is the default, so a bound source receives the picked colour without
        /// setting Mode. The default colour is black.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorComboBox),
               new FrameworkPropertyMetadata(System.Windows.Media.Colors.Black) { BindsTwoWayByDefault = true });

        /// <summary>
        /// Instantiates a new instance.
        /// </summary>
        public ColorComboBox()
        {
            InitializeComponent();
            // The grid shows the fixed colour list from ColorMenuItems.All.
            colorGrid.ItemsSource = ColorMenuItems.All;
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            // The popup has StaysOpen false, so it closes on any click outside it.
            selectionPopup.IsOpen = true;
        }

        private void ColorGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The grid's selected value is bound to SelectedColor; a choice closes the list.
            selectionPopup.IsOpen = false;
        }

        /// <summary>
        /// Gets or sets the selected color.
        /// </summary>
        public System.Windows.Media.Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }
    }
}
