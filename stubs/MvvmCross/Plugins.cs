// Replacement for MvvmCross's Messenger, File and ResourceLoader plugins and its main-thread dispatcher
// (MvvmCross.Plugin.Messenger, MvvmCross.Plugin.File, MvvmCross.Plugin.ResourceLoader, MvvmCross.Base).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace MvvmCross.Base
{
    public interface IMvxMainThreadAsyncDispatcher
    {
        Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true);
    }
}

namespace MvvmCross.Plugin.Messenger
{
    using MvvmCross.Base;

    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; }
    }

    public sealed class MvxSubscriptionToken
    {
        public Guid Id { get; } = Guid.NewGuid();
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionId) where TMessage : MvxMessage;
        bool HasSubscriptionsFor<TMessage>() where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    /// <summary>
    /// Delivers each published message to the subscribers of its type, on the main thread when the
    /// platform registered a dispatcher, else at once.
    /// </summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Type, Dictionary<Guid, Action<object>>> _subscriptions = new Dictionary<Type, Dictionary<Guid, Action<object>>>();

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
        {
            var token = new MvxSubscriptionToken();
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var subscribers))
                    _subscriptions[typeof(TMessage)] = subscribers = new Dictionary<Guid, Action<object>>();
                // Here the delivery delegate stays until Unsubscribe is called, and the token is
                // not disposable; MvvmCross's messenger keeps subscriptions by weak reference by
                // default, and disposing the token ends the subscription.
                subscribers[token.Id] = message => OnMainThread(() => deliveryAction((TMessage)message));
            }
            return token;
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionId) where TMessage : MvxMessage
        {
            lock (_subscriptions)
                if (_subscriptions.TryGetValue(typeof(TMessage), out var subscribers))
                    subscribers.Remove(subscriptionId.Id);
        }

        public bool HasSubscriptionsFor<TMessage>() where TMessage : MvxMessage
        {
            lock (_subscriptions)
                return _subscriptions.TryGetValue(typeof(TMessage), out var subscribers) && subscribers.Count > 0;
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            List<Action<object>> deliveries;
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var subscribers))
                    return;
                deliveries = subscribers.Values.ToList();
            }
            foreach (var delivery in deliveries)
                delivery(message);
        }

        private static void OnMainThread(Action action)
        {
            if (Mvx.IoCProvider.CanResolve<IMvxMainThreadAsyncDispatcher>())
                Mvx.IoCProvider.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(action);
            else
                action();
        }
    }
}

namespace MvvmCross.Plugin.File
{
    public interface IMvxFileStore
    {
        bool TryReadTextFile(string path, out string contents);
        void WriteFile(string path, string contents);
    }

    /// <summary>
    /// Files kept under one folder, the app's own files folder on a phone.
    /// </summary>
    public class MvxIoFileStore : IMvxFileStore
    {
        private readonly string _basePath;

        public MvxIoFileStore(string basePath)
        {
            _basePath = basePath;
            Directory.CreateDirectory(basePath);
        }

        public bool TryReadTextFile(string path, out string contents)
        {
            var fullPath = Path.Combine(_basePath, path);
            contents = System.IO.File.Exists(fullPath) ? System.IO.File.ReadAllText(fullPath) : null;
            return contents != null;
        }

        public void WriteFile(string path, string contents)
        {
            System.IO.File.WriteAllText(Path.Combine(_basePath, path), contents);
        }
    }
}

namespace MvvmCross.Plugin.ResourceLoader
{
    /// <summary>
    /// Reads the app's bundled resources; each platform supplies its own.
    /// </summary>
    public interface IMvxResourceLoader
    {
        string GetTextResource(string resourcePath);
    }
}
