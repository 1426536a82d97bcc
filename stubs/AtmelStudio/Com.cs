// Part of the stand-in Atmel Studio: an object of Visual Studio's automation model (EnvDTE), which
// answers only the members it is given, by name; any other member throws NotImplementedException.
namespace AtmelStudio
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;

    public class Com : RealProxy, IRemotingTypeInfo
    {
        private readonly Dictionary<string, Func<object[], object>> members = new Dictionary<string, Func<object[], object>>();
        private readonly Type[] interfaces;

        // The object is a type, and may be cast to other interfaces too, as a COM object may
        public Com(Type type, params Type[] otherInterfaces) : base(type)
        {
            interfaces = otherInterfaces.Concat(new[] { type }).ToArray();
        }

        public object Object
        {
            get { return GetTransparentProxy(); }
        }

        public string TypeName { get; set; }

        public Com On(string member, Func<object[], object> body)
        {
            members[member] = body;
            return this;
        }

        public bool CanCastTo(Type fromType, object o)
        {
            return interfaces.Any(i => fromType.IsAssignableFrom(i));
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            Func<object[], object> body;

            if (!members.TryGetValue(call.MethodName, out body))
                return new ReturnMessage(new NotImplementedException(GetProxiedType().Name + "." + call.MethodName), call);
            try
            {
                object result = body(call.Args);
                if (((MethodInfo)call.MethodBase).ReturnType == typeof(void))
                    result = null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
            catch (Exception e)
            {
                return new ReturnMessage(e, call);
            }
        }
    }
}
