/*
 * Code-behind for the help menu view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace PriviRel.Modules.ImportSceneSystem.Views
{
    public partial class ImportSceneTeacherNavigationView : UserControl
    {
        public ImportSceneTeacherNavigationView()
        {
            InitializeComponent();
        }
    }
}
