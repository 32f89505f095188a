/*
 * Code-behind for the scene menu entry view; its constructor only loads the XAML content.
 */
using System.Windows.Controls;

namespace PriviRel.Modules.SceneSystem.Views
{
    /// <summary>
    /// SceneNavigationView.xaml 的交互逻辑
    /// </summary>
    public partial class SceneNavigationView : UserControl
    {
        public SceneNavigationView()
        {
            InitializeComponent();
        }
    }
}
