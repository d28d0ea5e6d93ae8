/*
 * Delivers messages to registered objects by matching the runtime types of the published arguments
 * against the parameter lists of methods marked with MessageReceiverAttribute. RegisterListener
 * reflects over an object's type once and files each marked method under a contract built from its
 * parameter types; it also keeps a weak reference to the instance. PublishMessage builds a
 * contract the same way from its arguments and queues a call to each matching method on each live
 * instance of the owning type. The maps are static, shared through the single Instance, and both
 * entry points take the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace FAT.Application.Messages
{
    public class MessageManager
    {
        private class MessageContract : IEquatable<MessageContract>
        {
            private readonly Type[] _parametersTypes;

            public MessageContract(Type[] parametersTypes)
            {
                _parametersTypes = parametersTypes;
            }

            #region Public Methods

            /// <summary>
            /// Contracts are compared by their hash codes, not by the type arrays themselves. Order
            /// matters: (int, string) and (string, int) produce different contracts.
            /// </summary>
            public bool Equals(MessageContract other)
            {
                return other.GetHashCode() == GetHashCode();
            }

            public override bool Equals(object obj)
            {
                return obj is MessageContract other && Equals(other);
            }

            public override int GetHashCode()
            {
                // Worked example: parameters (string, int) concatenate to
                // "System.StringSystem.Int32", and that string's hash is the contract's hash.
                var s = _parametersTypes.Aggregate(string.Empty, (current, t) => current + t.FullName);
                return s.GetHashCode();
            }

            #endregion Public Methods
        }

        /// <summary>
        /// Instances are held through WeakReference, so registering does not keep an object alive.
        /// PublishMessage skips entries whose target has been collected.
        /// </summary>
        private static readonly Dictionary<Type, IList<WeakReference>> _typeAndVmMap;
        private static readonly Dictionary<MessageContract, IList<Tuple<Type, MethodInfo>>> _messageContractAndTypeMethodMap;
        private static readonly List<Type> _analyzedTypes;
        private object _sync = new object();

        public static MessageManager Instance { get; private set; }

        static MessageManager()
        {
            _typeAndVmMap = new Dictionary<Type, IList<WeakReference>>();
            _messageContractAndTypeMethodMap = new Dictionary<MessageContract, IList<Tuple<Type, MethodInfo>>>();
            _analyzedTypes = new List<Type>();
            Instance = new MessageManager();
        }

        private MessageManager()
        {
        }

        /// <summary>
        /// A type is reflected over only on its first registration. Registering the same object
        /// twice adds a second weak reference, so that object receives each matching message twice.
        /// A type with no marked methods returns early, before the type or the instance is
        /// recorded.
        /// </summary>
        public void RegisterListener(object obj)
        {
            var type = obj.GetType();

            lock (_sync)
            {
                if (!_analyzedTypes.Contains(type))
                {
                    var methodAndMessages = CollectMessagingContracts(type);
                    if (methodAndMessages.Count == 0)
                        return;
                    foreach (var method in methodAndMessages.Keys)
                    {
                        var messageContract = methodAndMessages[method];
                        if (!_messageContractAndTypeMethodMap.ContainsKey(messageContract))
                            _messageContractAndTypeMethodMap[messageContract] = new List<Tuple<Type, MethodInfo>>();

                        _messageContractAndTypeMethodMap[messageContract].Add(Tuple.Create(type, method));
                    }
                }
                if (!_typeAndVmMap.ContainsKey(type))
                    _typeAndVmMap[type] = new List<WeakReference>();
                _typeAndVmMap[type].Add(new WeakReference(obj));
                _analyzedTypes.Add(type);
            }
        }

        /// <summary>
        /// Only instance methods, public or not, that carry the attribute, return void and take at
        /// least one parameter become handlers.
        /// </summary>
        private IDictionary<MethodInfo, MessageContract> CollectMessagingContracts(Type viewModelSourceType)
        {
            var result = new Dictionary<MethodInfo, MessageContract>();
            var methodsDecoratedWithMessageReceiverAttribute = viewModelSourceType
                .GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(e => e.GetCustomAttributes(true)
                                    .OfType<MessageReceiverAttribute>()
                                    .Any()
                           && e.ReturnType == typeof(void) && e.GetParameters().Length != 0)
                           .ToList();
            methodsDecoratedWithMessageReceiverAttribute.ForEach(e => result.Add(e, new MessageContract(e.GetParameters().Select(p => p.ParameterType).ToArray())));
            return result;
        }

        /// <summary>
        /// Arguments are matched by exact runtime type, so a handler declared with object or a base
        /// type is not chosen for a derived argument. A null argument throws at GetType. Handlers
        /// run asynchronously, on the element's dispatcher for a UIElement and on the thread pool
        /// otherwise.
        /// </summary>
        public void PublishMessage(params object[] messageParameters)
        {
            var currentMessageContract = new MessageContract(messageParameters.Select(e => e.GetType()).ToArray());
            // Lookups take the same lock as RegisterListener, so they never run while it changes
            // the same dictionaries; the calls themselves are only queued here.
            lock (_sync)
            {
                if (!_messageContractAndTypeMethodMap.ContainsKey(currentMessageContract)) return;
                foreach (var typeAndMethod in _messageContractAndTypeMethodMap[currentMessageContract])
                {
                    foreach (var viewModelHandler in _typeAndVmMap[typeAndMethod.Item1])
                    {
                        if (!viewModelHandler.IsAlive || viewModelHandler.Target == null) continue;
                        // Target is read once into a local, so the queued call holds a strong
                        // reference to the object until it runs.
                        var viewModel = viewModelHandler.Target;
                        var action = new Action(() => typeAndMethod.Item2.Invoke(viewModel, messageParameters));
                        if (viewModel is UIElement element)
                            element.Dispatcher.BeginInvoke(action);
                        else
                            ThreadPool.QueueUserWorkItem(arg => action());
                    }
                }
            }
        }
    }
}
