// Stand-in for NortaRix.Lib.WPF's ILogger: the log sink the program hands to UIHelper.
using System;

namespace NortaRix.Lib.WPF.Interfaces
{
    public interface ILogger
    {
        void LogFatal(Exception ex, string title);

        void LogFatal(string error, string title);

        void LogInfo(string info, string title);
    }
}
