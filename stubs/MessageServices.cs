// Stand-in for the message bus of TeamDev.SDK.MVVM, outside code that no package registry serves:
// a small publish/subscribe bus that hands each payload to the handlers subscribed to its key.
using System;
using System.Collections.Generic;

namespace TeamDev.SDK.MVVM
{
    public class MessageServices
    {
        public static MessageServices Current { get; } = new MessageServices();

        private readonly Dictionary<string, List<Action<object, object>>> handlers = new Dictionary<string, List<Action<object, object>>>();

        //The handler gets the sender and the payload of each message published under the key
        public void Subscribe(string key, Action<object, object> handler)
        {
            lock (handlers)
            {
                if (!handlers.TryGetValue(key, out var list)) handlers[key] = list = new List<Action<object, object>>();
                list.Add(handler);
            }
        }

        public void Publish(string key, object sender, object payload)
        {
            Action<object, object>[] listeners;
            lock (handlers) listeners = handlers.TryGetValue(key, out var list) ? list.ToArray() : new Action<object, object>[0];
            foreach (var handler in listeners) handler(sender, payload);
        }
    }
}
