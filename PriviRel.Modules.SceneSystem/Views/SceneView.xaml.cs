/*
 * Code-behind for the paged scene list view; its constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;
using PriviRel.Modules.SceneSystem.Controls;

namespace PriviRel.Modules.SceneSystem.Views
{
    /// <summary>
    /// SceneView.xaml 的交互逻辑
    /// </summary>
    public partial class SceneView : UserControl
    {
        public SceneView()
        {
            InitializeComponent();
        }
    }
}
