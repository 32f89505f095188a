// Stand-in for Miniblink's script bindings: functions that page scripts may call.
using System;

namespace Miniblink
{
    public class NetFuncContext
    {
        public object[] Parameters { get; set; }
    }

    public class NetFunc
    {
        public NetFunc(string name, Func<NetFuncContext, object> func, object state)
        {
            Name = name;
            Func = func;
        }

        public string Name { get; }

        public Func<NetFuncContext, object> Func { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class NetFuncAttribute : Attribute
    {
    }
}
