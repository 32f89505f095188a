/*
 * Drives the user menu popup from a toggle button. Checking the button opens the popup and
 * disables the button, so it cannot be toggled while the popup is open. Closing the popup, whether
 * by the inner button or otherwise, unchecks the toggle and re-enables it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PriviRel.Modules.UserSystem.Views
{
    /// <summary>
    /// UserMenuView.xaml 的交互逻辑
    /// </summary>
    public partial class UserMenuView : UserControl
    {
        public UserMenuView()
        {
            InitializeComponent();
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            tb.IsChecked = false;
            tb.IsEnabled = true;
        }

        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            popup.IsOpen = true;
            tb.IsEnabled = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            popup.IsOpen = false;
        }
    }
}
