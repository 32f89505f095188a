/*
 * Code-behind for the material user control; it only loads its XAML layout through
 * InitializeComponent and adds no logic of its own.
 */
using System.Windows.Controls;

namespace PriviRel.Modules.MaterialSystem.Controls
{
    /// <summary>
    /// MaterialUC.xaml 的交互逻辑
    /// </summary>
    public partial class MaterialUC : UserControl
    {
        public MaterialUC()
        {
            InitializeComponent();
        }
    }
}
