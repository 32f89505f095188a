/*
 * Passes account info from browser script to whatever handler is assigned to callback; nothing
 * happens when none is assigned.
 */
using Miniblink;

namespace PriviRel.Modules.UserSystem.Controls
{
    public delegate void JsUserAccountCallback(string userInfo);

    public class JsUserAccountCallbackProxy
    {
        public JsUserAccountCallback callback;

        [NetFunc]
        public void SetUserAccountInfo(string info)
        {
            callback?.Invoke(info);
        }
    }
}
