/*
 * Code-behind for the message dialog view; it only loads the XAML markup.
 */
using System.Windows.Controls;

namespace PriviRel.Core.Views
{
    /// <summary>
    /// MsgDialogView.xaml 的交互逻辑
    /// </summary>
    public partial class MsgDialogView : UserControl
    {
        public MsgDialogView()
        {
            InitializeComponent();
        }
    }
}
