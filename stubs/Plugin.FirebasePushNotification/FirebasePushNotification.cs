// Stand-in for the Plugin.FirebasePushNotification package (CrossFirebasePushNotification): push
// messages from Firebase Cloud Messaging. No push service reaches this device; the head opens a
// notification itself (screen loop: `push <command>`) through OpenNotification, which raises
// OnNotificationOpened as a tap on a delivered notification would.
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data, string identifier = "")
        {
            Data = data;
            Identifier = identifier;
        }

        /// <summary>The notification's data payload.</summary>
        public IDictionary<string, object> Data { get; }

        /// <summary>The action the user chose on the notification; empty for a tap on it.</summary>
        public string Identifier { get; }
    }

    public delegate void FirebasePushNotificationResponseEventHandler(object source, FirebasePushNotificationResponseEventArgs e);

    public interface IFirebasePushNotification
    {
        /// <summary>Raised when the user opens a notification.</summary>
        event FirebasePushNotificationResponseEventHandler OnNotificationOpened;

        void RegisterForPushNotifications();

        void Subscribe(string topic);
    }

    public static class CrossFirebasePushNotification
    {
        public static DevicePushNotification Current { get; } = new DevicePushNotification();
    }

    public class DevicePushNotification : IFirebasePushNotification
    {
        private readonly List<string> topics = new List<string>();

        public event FirebasePushNotificationResponseEventHandler OnNotificationOpened;

        /// <summary>True once the app asked to be registered.</summary>
        public bool IsRegistered { get; private set; }

        /// <summary>The topics the app subscribed to.</summary>
        public IReadOnlyList<string> SubscribedTopics => topics;

        public void RegisterForPushNotifications()
        {
            IsRegistered = true;
        }

        public void Subscribe(string topic)
        {
            if (!topics.Contains(topic))
            {
                topics.Add(topic);
            }
        }

        /// <summary>Called by the head: the user opened a notification carrying this data.</summary>
        public void OpenNotification(IDictionary<string, object> data)
        {
            OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(data ?? new Dictionary<string, object>()));
        }
    }
}
