/*
 * Code-behind for the import menu view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace PriviRel.Modules.ImportSceneSystem.Views
{
    public partial class ImportSceneNavigationView : UserControl
    {
        public ImportSceneNavigationView()
        {
            InitializeComponent();
        }
    }
}
