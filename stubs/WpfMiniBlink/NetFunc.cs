// Stand-in for Miniblink's script bindings: functions that page scripts may call.
using System;

namespace Miniblink
{
    public class NetFuncContext
    {
        internal object[] Parameters { get; set; }
    }

    public class NetFunc
    {
        public NetFunc(string name, Func<NetFuncContext, object> func, object state)
        {
            Name = name;
            Func = func;
        }

        internal string Name { get; }

        internal Func<NetFuncContext, object> Func { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class NetFuncAttribute : Attribute
    {
    }
}
