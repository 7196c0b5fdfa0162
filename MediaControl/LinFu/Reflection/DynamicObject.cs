using System;
using System.Reflection;
using LinFu.Common;
using LinFu.Delegates;

namespace LinFu.Reflection
{
    /// <summary>
    /// Wraps an object and reaches its members by name, public or not, instance or static,
    /// including those declared on base classes.
    /// </summary>
    public class DynamicObject
    {
        private const BindingFlags AllDeclared = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

        private object _target;
        private readonly PropertyList _properties;
        private readonly MethodList _methods;

        public DynamicObject(object target)
        {
            _target = target;
            _properties = new PropertyList(this);
            _methods = new MethodList(this);
        }

        public object Target
        {
            get { return _target; }
            set { _target = value; }
        }

        /// <summary>
        /// Properties[name] reads or writes a property of that name, or else a field.
        /// </summary>
        public PropertyList Properties
        {
            get { return _properties; }
        }

        /// <summary>
        /// Methods[name] gives a delegate that calls the method of that name best matching the
        /// arguments it is given.
        /// </summary>
        public MethodList Methods
        {
            get { return _methods; }
        }

        /// <summary>
        /// Properties first (the most derived type first), then fields. Indexers are skipped.
        /// </summary>
        private MemberInfo FindMember(string name)
        {
            for (Type type = _target.GetType(); type != null; type = type.BaseType)
                foreach (PropertyInfo property in type.GetProperties(AllDeclared))
                    if (property.Name == name && property.GetIndexParameters().Length == 0)
                        return property;

            for (Type type = _target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, AllDeclared);
                if (field != null)
                    return field;
            }
            throw new MissingMemberException(_target.GetType().FullName, name);
        }

        /// <summary>
        /// Every method of that name is scored with a FuzzyItem: one test for the argument count,
        /// and per argument one for assignability and one for the exact type. The highest
        /// confidence wins (the first found on a tie) and is invoked through DefaultInvoker.
        /// </summary>
        private object Invoke(string name, object[] args)
        {
            FuzzyItem<MethodInfo> best = null;
            for (Type type = _target.GetType(); type != null; type = type.BaseType)
            {
                foreach (MethodInfo method in type.GetMethods(AllDeclared))
                {
                    if (method.Name != name)
                        continue;

                    ParameterInfo[] parameters = method.GetParameters();
                    FuzzyItem<MethodInfo> candidate = new FuzzyItem<MethodInfo>(method);
                    candidate.Test(m => parameters.Length == args.Length);
                    for (int i = 0; i < args.Length && i < parameters.Length; i++)
                    {
                        Type parameterType = parameters[i].ParameterType;
                        object arg = args[i];
                        candidate.Test(m => arg == null ? !parameterType.IsValueType : parameterType.IsInstanceOfType(arg));
                        candidate.Test(m => arg != null && parameterType == arg.GetType());
                    }

                    if (best == null || candidate.Confidence > best.Confidence)
                        best = candidate;
                }
            }
            if (best == null)
                throw new MissingMethodException(_target.GetType().FullName, name);

            return new DefaultInvoker().Invoke(_target, best.Item, new object[0], args);
        }

        public class PropertyList
        {
            private readonly DynamicObject _owner;

            internal PropertyList(DynamicObject owner)
            {
                _owner = owner;
            }

            public object this[string name]
            {
                get
                {
                    MemberInfo member = _owner.FindMember(name);
                    if (member is PropertyInfo)
                        return ((PropertyInfo)member).GetValue(_owner._target, null);
                    return ((FieldInfo)member).GetValue(_owner._target);
                }
                set
                {
                    MemberInfo member = _owner.FindMember(name);
                    if (member is PropertyInfo)
                        ((PropertyInfo)member).SetValue(_owner._target, value, null);
                    else
                        ((FieldInfo)member).SetValue(_owner._target, value);
                }
            }
        }

        public class MethodList
        {
            private readonly DynamicObject _owner;

            internal MethodList(DynamicObject owner)
            {
                _owner = owner;
            }

            public CustomDelegate this[string name]
            {
                get { return delegate(object[] args) { return _owner.Invoke(name, args); }; }
            }
        }
    }
}
