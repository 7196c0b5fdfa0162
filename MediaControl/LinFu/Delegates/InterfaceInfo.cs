/*
 * Holds a return type together with its ordered parameter types as a plain value, with no members
 * beyond its constructor.
 */
using System;

namespace LinFu.Delegates
{
    internal struct InterfaceInfo
    {
        public InterfaceInfo(System.Type returnType, System.Type[] parameters)
        {
            ReturnType = returnType;
            Parameters = parameters;
        }
        public System.Type ReturnType;
        public System.Type[] Parameters;
    }
}
