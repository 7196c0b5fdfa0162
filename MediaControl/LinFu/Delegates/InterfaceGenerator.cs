/*
 * EventBinder attaches and detaches handlers on a named event found by reflection, including
 * non-public instance events. BindToEvent builds a delegate of the event's own handler type from a
 * CustomDelegate body through DelegateFactory.DefineDelegate, subscribes it, and returns it so the
 * caller can later pass that same delegate to UnbindFromEvent. InterfaceMethodInfo only holds a
 * method name, return type and argument types. Both binder methods throw ArgumentNullException for
 * a null source and ArgumentException when no matching event exists.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Messaging;

namespace LinFu.Delegates
{
    public class InterfaceMethodInfo
    {
        private string _methodName;
        private Type _returnType;
        private Type[] _argumentTypes;
        public string MethodName
        {
            get
            {
                return _methodName;
            }

            set
            {
                _methodName = value;
            }
        }
        public Type ReturnType
        {
            get
            {
                return _returnType;
            }

            set
            {
                _returnType = value;
            }
        }

        /// <summary>
        /// The getter returns the stored array itself, so changing its elements changes this
        /// object.
        /// </summary>
        public Type[] ArgumentTypes
        {
            get
            {
                return _argumentTypes;
            }

            set
            {
                _argumentTypes = value;
            }
        }
    }

    public static class EventBinder
    {
        public static MulticastDelegate BindToEvent(string eventName, object source, CustomDelegate body)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            Type sourceType = source.GetType();

            // Find the appropriate event
            const BindingFlags eventFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic;
            // Only instance events match these flags, so a static event with this name is reported
            // as not found.
            EventInfo info = sourceType.GetEvent(eventName, eventFlags);

            if (info == null)
                throw new ArgumentException(string.Format("Event '{0}' was not found on source type '{1}'", eventName, sourceType.FullName));

            Type eventHandlerType = info.EventHandlerType;
            // AddEventHandler needs a delegate of exactly the event's handler type, so the body is
            // wrapped in a delegate of that type.
            MulticastDelegate handler = DelegateFactory.DefineDelegate(eventHandlerType, body);
            // Bind the event handler to the delegate
            info.AddEventHandler(source, handler);
            // Keep this delegate; it is the one UnbindFromEvent must be given to remove the
            // subscription.
            return handler;
        }

        public static void UnbindFromEvent(string eventName, object source, MulticastDelegate target)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            Type sourceType = source.GetType();

            // Find the appropriate event
            const BindingFlags eventFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic;
            EventInfo info = sourceType.GetEvent(eventName, eventFlags);

            if (info == null)
                throw new ArgumentException(string.Format("Event '{0}' was not found on source type '{1}'", eventName, sourceType.FullName));

            Type eventHandlerType = info.EventHandlerType;

            // target should be the delegate BindToEvent returned for this event and source.
            info.RemoveEventHandler(source, target);
        }
    }
}
