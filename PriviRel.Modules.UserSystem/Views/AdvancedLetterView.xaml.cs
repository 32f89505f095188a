/*
 * Code-behind for the letter dialog; it only loads the XAML, and its behaviour lives in
 * AdvancedLetterViewModel.
 */
using System.Windows.Controls;

namespace PriviRel.Modules.UserSystem.Views
{
    /// <summary>
    /// AdvancedLetterView.xaml 的交互逻辑
    /// </summary>
    public partial class AdvancedLetterView : UserControl
    {
        public AdvancedLetterView()
        {
            InitializeComponent();
        }
    }
}
