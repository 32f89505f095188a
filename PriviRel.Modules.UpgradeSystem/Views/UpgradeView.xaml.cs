/*
 * Window that shows the update view model and also serves as a Prism dialog window. Each
 * IDialogWindow member is implemented explicitly and forwards to the matching Window member or
 * event, so the dialog service and direct Show or ShowDialog calls drive the same window.
 * StartCheckUpdate resolves it from the container and opens it modally for constraint results and
 * modelessly otherwise.
 */
using Prism.Services.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PriviRel.Modules.UpgradeSystem.Views
{
    /// <summary>
    /// UpgradeView.xaml 的交互逻辑
    /// </summary>
    public partial class UpgradeView : Window, IDialogWindow
    {
        public UpgradeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Plain storage for the dialog result; nothing in this class sets or reads it.
        /// </summary>
        public IDialogResult Result { get; set; }



        #region IDialogWindow 成员

        /// <summary>
        /// this.Close() resolves to Window.Close, not back to this method, because explicit
        /// interface members are not found through the class's own members.
        /// </summary>
        void IDialogWindow.Close()
        {
            this.Close();
        }

        Window IDialogWindow.Owner
        {
            get
            {
                return this.Owner;
            }
            set
            {
                this.Owner = value;
            }
        }

        void IDialogWindow.Show()
        {
            this.Show();
        }

        bool? IDialogWindow.ShowDialog()
        {
            return this.ShowDialog();
        }

        object IDialogWindow.DataContext
        {
            get
            {
                return base.DataContext;
            }
            set
            {
                base.DataContext = value;
            }
        }

        event RoutedEventHandler IDialogWindow.Loaded
        {
            add
            {
                base.Loaded += value;
            }
            remove
            {
                base.Loaded -= value;
            }
        }

        event EventHandler IDialogWindow.Closed
        {
            add { this.Closed += value; }
            remove { this.Closed -= value; }
        }

        event System.ComponentModel.CancelEventHandler IDialogWindow.Closing
        {
            add
            {
                this.Closing += value;
            }
            remove
            {
                this.Closing -= value;
            }
        }

        Style IDialogWindow.Style
        {
            get
            {
                return this.Style;
            }
            set
            {
                this.Style = value;
            }
        }
        #endregion
    }
}
