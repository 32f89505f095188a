/*
 * Code-behind for the user region view; it only loads the XAML. The module registers this view for
 * navigation and places it in UserRegion.
 */
using Prism.Commands;
using Prism.Events;
using PriviRel.Core;
using PriviRel.Core.Config;
using PriviRel.Core.ViewModels;
using NortaRix.Lib.WPF.Helpers;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;
using System.Windows.Media.Effects;

namespace PriviRel.Modules.UserSystem.Views
{
    /// <summary>
    /// UserView.xaml 的交互逻辑
    /// </summary>
    public partial class UserView : UserControl
    {
        public UserView()
        {
            InitializeComponent();
        }
    }
}
