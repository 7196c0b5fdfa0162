/*
 * Base for interceptors, where a subclass supplies Intercept(InvocationInfo). The five-argument
 * overload packs the raw call data into an InvocationInfo and forwards it to that method. The
 * implicit conversion lets any interceptor be passed where an InterceptorHandler delegate is
 * expected.
 */
namespace LinFu.DynamicProxy
{
    using LinFu.Reflection;
    using System;
    using System.Diagnostics;
    using System.Reflection;

    public abstract class Interceptor : IInterceptor
    {
        protected Interceptor()
        {
        }

        public abstract object Intercept(InvocationInfo info);

        public static implicit operator InterceptorHandler(Interceptor interceptor)
        {
            return new InterceptorHandler(interceptor.Intercept);
        }

        public object Intercept(object proxy, MethodInfo targetMethod, StackTrace trace, System.Type[] genericTypeArgs, object[] args)
        {
            InvocationInfo info = new InvocationInfo(proxy, targetMethod, trace, genericTypeArgs, args);
            return this.Intercept(info);
        }
    }
}
