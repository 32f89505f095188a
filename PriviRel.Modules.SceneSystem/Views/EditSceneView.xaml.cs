/*
 * Code-behind for the edit dialog content. A left-button press on a border drags the hosting
 * window, and a button click closes that window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PriviRel.Modules.SceneSystem.Views
{
    /// <summary>
    /// EditSceneView.xaml 的交互逻辑
    /// </summary>
    public partial class EditSceneView : UserControl
    {
        public EditSceneView()
        {
            InitializeComponent();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // WPF allows DragMove only while the left mouse button is down, which this handler's
            // event guarantees.
            Window.GetWindow(this).DragMove();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
