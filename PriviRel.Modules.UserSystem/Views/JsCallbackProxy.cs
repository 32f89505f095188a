/*
 * Declares a three-value SucaiType enum and delegate types for callbacks that take a JSON string,
 * a URL or nothing.
 */
using Miniblink;

namespace PriviRel.Modules.UserSystem.Views
{
    /// <summary>
    /// Values are set explicitly, so Upgrade is 0, Personal 1 and Bill 2.
    /// </summary>
    public enum SucaiType
    {
        Upgrade = 0,
        Personal = 1,
        Bill = 2
    }

    public delegate void SetSwitchEthernetCallback(string json);
    public delegate void ShowMaterialDetailCallback(string json);
    public delegate void OpenSmPersonalCallback();
    public delegate void SetFormSizeCallback(string json);
    public delegate void SetFormStyleCallback(string json);
    public delegate void BindServiceCallback();
    public delegate void RestartClientCallback();
    public delegate void LogoutCallback();
    public delegate void AddDataSourceCallback(string json);
    public delegate void OpenUrlOnBroswerCallback(string url);
    public delegate void CloseFormCallback();
    public delegate void SaveNotRestatClientCallback();
}
