using System.Windows;
using System.Windows.Controls;

namespace PriviRel.Core.Controls
{
    /// <summary>
    /// Busy indicator shown until Stop is called.
    /// </summary>
    public class WaitingProgress : ProgressBar
    {
        public WaitingProgress()
        {
            IsIndeterminate = true;
        }

        public void Stop()
        {
            IsIndeterminate = false;
            Visibility = Visibility.Collapsed;
        }
    }
}
