using System.Windows.Controls;

namespace PriviRel.Core.Views
{
    /// <summary>
    /// MsgDialogView.xaml 的交互逻辑
    /// </summary>
    public partial class MsgDialogView : UserControl
    {
        /// <summary>
        /// The XAML declares no content, so the view's layout comes from elsewhere.
        /// </summary>
        public MsgDialogView()
        {
            InitializeComponent();
        }
    }
}
