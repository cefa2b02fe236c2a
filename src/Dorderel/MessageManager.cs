using System.Collections.Generic;

namespace Dorderel
{
    public delegate void MessageObserver(Message message);

    public class Message
    {
        public string ID;
        public Dictionary<string, object> data;
    }

    /// <summary>
    /// Hands each posted message to the observers added under its ID.
    /// </summary>
    public class MessageManager
    {
        public static readonly MessageManager main = new MessageManager();

        private Dictionary<string, List<MessageObserver>> _observers = new Dictionary<string, List<MessageObserver>>();

        public void AddObserver(string id, MessageObserver observer)
        {
            if (!_observers.ContainsKey(id))
            {
                _observers[id] = new List<MessageObserver>();
            }

            _observers[id].Add(observer);
        }

        public void RemoveObserver(string id, MessageObserver observer)
        {
            if (_observers.ContainsKey(id))
            {
                _observers[id].Remove(observer);
            }
        }

        public void PostNotification(string id, Dictionary<string, object> data = null)
        {
            if (!_observers.ContainsKey(id)) { return; }

            Message message = new Message { ID = id, data = data };

            // A copy, so an observer may add or remove observers while the message is handed on.
            foreach (MessageObserver observer in _observers[id].ToArray())
            {
                observer(message);
            }
        }
    }
}
