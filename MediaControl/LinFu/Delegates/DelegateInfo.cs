/*
 * Describes a delegate signature as a return type plus ordered parameter types, with equality
 * defined over those types so two descriptions of one signature match. Equals hands off to
 * Compare, which checks the return type first and then the parameter arrays position by position.
 */
using System;

namespace LinFu.Delegates
{
    internal struct DelegateInfo 
    {
        public System.Type ReturnType;
        public System.Type[] Parameters;
        public DelegateInfo(System.Type returnType, Type[] parameterTypes)
        {
            ReturnType = returnType;
            Parameters = parameterTypes;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DelegateInfo))
                return false;

            DelegateInfo delegateInfo = (DelegateInfo)obj;

            return Compare(this, delegateInfo);
        }

        /// <summary>
        /// A mismatched return type ends the check before either parameter array is examined.
        /// </summary>
        private static bool Compare(DelegateInfo lhs, DelegateInfo rhs)
        {
            if (lhs.ReturnType != rhs.ReturnType)
                return false;

            return CompareParameters(lhs, rhs.Parameters);

            
        }

        /// <summary>
        /// Both arrays null counts as equal, one null array as different. Otherwise the lengths and
        /// each position must match exactly.
        /// </summary>
        private static bool CompareParameters(DelegateInfo info, Type[] parameterTypes)
        {
            if (info.Parameters == null && parameterTypes == null)
                return true;

            if (info.Parameters == null || parameterTypes == null)
                return false;

            // For example, parameters (int, string) against (int) fail here on length 2 versus 1,
            // without any element being looked at.
            if (info.Parameters.Length != parameterTypes.Length)
                return false;


            for (int i = 0; i < parameterTypes.Length; i++)
            {
                if (info.Parameters[i] != parameterTypes[i])
                    return false;
            }

            return true;
        }
    }
}
