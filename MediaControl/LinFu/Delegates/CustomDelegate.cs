using System.Collections.Generic;
using System.Reflection;

// The tests reach DefaultInvoker, which is internal.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("MediaControl.Tests")]

namespace LinFu.Delegates
{
    /// <summary>
    /// A method body that takes any arguments as one array.
    /// </summary>
    public delegate object CustomDelegate(params object[] args);

    /// <summary>
    /// Marks an argument slot left open (see <see cref="Args.Lambda"/>).
    /// </summary>
    public class Lambda
    {
    }

    /// <summary>
    /// Calls a method with curried arguments followed by the call's own arguments.
    /// </summary>
    public interface IInvoker
    {
        object Invoke(object target, MethodBase targetMethod, IEnumerable<object> curriedArguments, IEnumerable<object> invokeArguments);
    }

    /// <summary>
    /// An argument whose value is computed only when the call is made.
    /// </summary>
    public interface IDeferredArgument
    {
        object Evaluate();
    }
}
