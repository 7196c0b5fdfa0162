namespace LinFu.DynamicProxy
{
    /// <summary>
    /// Represents an <see cref="Interceptor"/> that forwards each call to an <see cref="InvocationHandler"/>.
    /// </summary>
    public class MethodBody : Interceptor
    {
        private InvocationHandler _handler;

        public MethodBody(InvocationHandler handler)
        {
            _handler = handler;
        }

        /// <summary>
        /// Each intercepted call is handed straight to the handler, and the handler's return value
        /// becomes the call's result.
        /// </summary>
        public override object Intercept(InvocationInfo info)
        {
            return _handler.Invoke(info);
        }
    }
}
