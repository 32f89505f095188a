/*
 * Code-behind for the navigation-region control; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace PriviRel.Modules.UpgradeSystem.Views
{
    /// <summary>
    /// 侧边栏，菜单等导航区域使用的区域视图
    /// </summary>
    public partial class UpgradeNavigationView : UserControl
    {
        /// <summary>
        /// 构造
        /// </summary>
        public UpgradeNavigationView()
        {
            InitializeComponent();
        }
    }
}
