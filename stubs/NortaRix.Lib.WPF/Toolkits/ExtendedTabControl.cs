// Stand-in for NortaRix.Lib.WPF's ExtendedTabControl: a plain tab control.
using System.Windows.Controls;

namespace NortaRix.Lib.WPF.Toolkits
{
    public class ExtendedTabControl : TabControl
    {
    }
}
