using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace LinFu.Delegates
{
    /// <summary>
    /// Builds delegates of any type whose calls go to a <see cref="CustomDelegate"/>.
    /// </summary>
    public static class DelegateFactory
    {
        /// <summary>
        /// The delegate's arguments are boxed into one object[] for body, and body's result is
        /// converted to the delegate's return type (dropped for void).
        /// </summary>
        public static MulticastDelegate DefineDelegate(Type delegateType, CustomDelegate body)
        {
            MethodInfo invoke = delegateType.GetMethod("Invoke");
            ParameterExpression[] parameters = invoke.GetParameters()
                .Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();

            Expression call = Expression.Invoke(Expression.Constant(body),
                Expression.NewArrayInit(typeof(object), parameters.Select(p => (Expression)Expression.Convert(p, typeof(object)))));
            if (invoke.ReturnType != typeof(void))
                call = Expression.Convert(call, invoke.ReturnType);

            return (MulticastDelegate)Expression.Lambda(delegateType, call, parameters).Compile();
        }
    }
}
