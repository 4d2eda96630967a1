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
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        /// <summary>The notification's data payload.</summary>
        public IDictionary<string, object> Data { get; }
    }

    public delegate void FirebasePushNotificationResponseEventHandler(object source, FirebasePushNotificationResponseEventArgs e);

    public static class CrossFirebasePushNotification
    {
        public static DevicePushNotification Current { get; } = new DevicePushNotification();
    }

    public class DevicePushNotification
    {
        /// <summary>Raised when the user opens a notification.</summary>
        public event FirebasePushNotificationResponseEventHandler OnNotificationOpened;

        /// <summary>No push service reaches this device: there is nothing to register with.</summary>
        public void RegisterForPushNotifications()
        {
        }

        /// <summary>Called by the head: the user opened a notification carrying this data.</summary>
        public void OpenNotification(IDictionary<string, object> data)
        {
            OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(data ?? new Dictionary<string, object>()));
        }
    }
}
