/*
 * Interceptor that routes each intercepted call to the target DynamicObject's method registered
 * under the same name. It passes on the call's arguments and returns that method's result.
 */
using LinFu.DynamicProxy;

namespace LinFu.Reflection
{
    internal class DuckType :
        Interceptor
    {
        readonly DynamicObject _target;
        public DuckType(DynamicObject target)
        {
            _target = target;
        }

        #region Overrides of Interceptor

        public override object Intercept(InvocationInfo info)
        {
            // Get the method name
            string methodName = info.TargetMethod.Name;

            // Execute the method
            return _target.Methods[methodName].Invoke(info.Arguments);
        }

        #endregion

    }
}
