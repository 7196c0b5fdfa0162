/*
 * Implements IInvoker by calling a method through reflection with one argument list built from two
 * sources. GetCombinedArguments opens one marker slot per parameter, then AssignArguments fills
 * the open slots in order: first with the curried values, then with the call's own values,
 * evaluating any IDeferredArgument as it is placed. Invoke copies those slots into the reflection
 * call and passes the target method's own exceptions on to the caller.
 */
using System.Collections.Generic;

namespace LinFu.Delegates
{
    internal class DefaultInvoker : IInvoker
    {
        public object Invoke(object target, System.Reflection.MethodBase targetMethod, IEnumerable<object> curriedArguments, IEnumerable<object> invokeArguments)
        {
            List<object> combinedArguments = GetCombinedArguments(targetMethod, curriedArguments, invokeArguments);

            System.Reflection.ParameterInfo[] mParams = targetMethod.GetParameters();
            int nParamCount = mParams == null ? 0 : mParams.Length;

            object[] args = new object[nParamCount];
            for (int i = 0; i < nParamCount; i++)
                args[i] = combinedArguments[i];

            // A method whose single parameter is object[] gets the combined list wrapped in one
            // array as that parameter.
            bool isVarArg = (mParams != null && mParams.Length == 1
                             && mParams[0].ParameterType == typeof(object[]));

            if (isVarArg)
                args = new object[] { combinedArguments.ToArray() };

            object result = null;
            try
            {
                result = targetMethod.Invoke(target, args);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                // Unwraps the reflection wrapper so callers catch the exception the target method
                // threw.
                throw e.InnerException;
            }

            return result;
        }

        private static List<object> GetCombinedArguments(System.Reflection.MethodBase targetMethod, IEnumerable<object> curriedArguments, IEnumerable<object> invokeArguments)
        {
            System.Reflection.ParameterInfo[] targetParams = targetMethod.GetParameters();
            int targetParamCount = (targetParams != null ? targetParams.Length : 0);

            List<object> combinedArguments = new List<object>();

            for (int i = 0; i < targetParamCount; i++)
            {
                // Each slot starts as the open marker. For example, M(int a, string b) with
                // curried [5] and invoke ["x"] goes [marker, marker], then [5, marker], then [5,
                // "x"].
                combinedArguments.Add(Args.Lambda);
            }

            // Curried values go first so the call's own values only fill the slots they left open.
            AssignArguments(curriedArguments, combinedArguments);
            AssignArguments(invokeArguments, combinedArguments);

            return combinedArguments;
        }

        private static void AssignArguments(IEnumerable<object> sourceList, IList<object> targetList)
        {
            Queue<object> args = new Queue<object>(sourceList);

            for (int i = 0; i < targetList.Count; i++)
            {
                // Slots still open when the source runs out keep the marker. Source values beyond
                // the open slots are ignored.
                if (args.Count == 0)
                    return;

                // Only slots still holding the marker are filled, so earlier values are never
                // overwritten.
                if (targetList[i] == (object)Args.Lambda)
                {
                    object val = args.Dequeue();
                    if (val is IDeferredArgument)
                    {
                        IDeferredArgument deferred = (IDeferredArgument)val;
                        val = deferred.Evaluate();
                    }
                    targetList[i] = val;
                }
            }
        }
    }
}
