/*
 * Code-behind for the material content view that MaterialNavigationViewModel resolves and places
 * in the content region. Its constructor only loads the markup.
 */
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;
using Prism.Services.Dialogs;
using VZUtils;
using PriviRel.Core.Models;
using PriviRel.Core.Constants;
using PriviRel.Core;
using PriviRel.Core.Event;
using PriviRel.Core.Helper;
using NortaRix.Lib.WPF.Toolkits;

namespace PriviRel.Modules.MaterialSystem.Views
{
    /// <summary>
    /// MaterialView.xaml 的交互逻辑
    /// </summary>
    public partial class MaterialView : UserControl
    {
        public MaterialView()
        {
            InitializeComponent();
        }
    }
}
