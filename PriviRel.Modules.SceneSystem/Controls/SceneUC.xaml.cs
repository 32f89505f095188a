/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace PriviRel.Modules.SceneSystem.Controls
{
    /// <summary>
    /// SceneUC.xaml 的交互逻辑
    /// </summary>
    public partial class SceneUC : UserControl
    {
        public SceneUC()
        {
            InitializeComponent();
        }
    }
}
