/*
 * Code-behind for the material navigation menu view; its constructor only loads the markup.
 */
using System.Windows.Controls;

namespace PriviRel.Modules.MaterialSystem.Views
{
    /// <summary>
    /// MaterialNavigationView.xaml 的交互逻辑
    /// </summary>
    public partial class MaterialNavigationView : UserControl
    {
        public MaterialNavigationView()
        {
            InitializeComponent();
        }
    }
}
