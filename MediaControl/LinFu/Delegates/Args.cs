using System.Linq.Expressions;

namespace LinFu.Delegates
{
    /// <summary>
    /// Defines a static class that contains extension methods
    /// that make it easier to create lambda expressions.
    /// </summary>
    public static class Args
    {
        /// <summary>
        /// Returns a reference to a <see cref="Lambda"/> class instance.
        /// </summary>
        public static Lambda Lambda
        {
            get { return _lambda; }
        }

        /// <summary>
        /// Holds a reference to a <see cref="Lambda"/> instance.
        /// </summary>
        private static readonly Lambda _lambda = new Lambda();
    }
}
