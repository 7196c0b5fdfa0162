using System;
using System.Diagnostics;
using System.Reflection;

namespace LinFu.DynamicProxy
{
    /// <summary>
    /// Handles a call made on a proxy.
    /// </summary>
    public interface IInterceptor
    {
        object Intercept(InvocationInfo info);
    }

    /// <summary>
    /// A call on a proxy, as raw data.
    /// </summary>
    public delegate object InterceptorHandler(object proxy, MethodInfo targetMethod, StackTrace trace, Type[] genericTypeArgs, object[] args);

    /// <summary>
    /// A call on a proxy, packed into one <see cref="InvocationInfo"/>.
    /// </summary>
    public delegate object InvocationHandler(InvocationInfo info);

    /// <summary>
    /// The data of one call made on a proxy.
    /// </summary>
    public class InvocationInfo
    {
        private readonly object _proxy;
        private readonly MethodInfo _targetMethod;
        private readonly StackTrace _stackTrace;
        private readonly Type[] _typeArguments;
        private readonly object[] _arguments;

        public InvocationInfo(object proxy, MethodInfo targetMethod, StackTrace trace, Type[] genericTypeArgs, object[] args)
        {
            _proxy = proxy;
            _targetMethod = targetMethod;
            _stackTrace = trace;
            _typeArguments = genericTypeArgs;
            _arguments = args;
        }

        public object Target { get { return _proxy; } }
        public MethodInfo TargetMethod { get { return _targetMethod; } }
        public StackTrace StackTrace { get { return _stackTrace; } }
        public Type[] TypeArguments { get { return _typeArguments; } }
        public object[] Arguments { get { return _arguments; } }
    }
}
