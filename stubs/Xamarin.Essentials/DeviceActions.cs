// Stand-in for the device half of the Xamarin.Essentials 1.8.1 package: the implementation assembly for the stand-in device, with only the members TALVITIA calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// What the stand-in device was asked to do outside the app (open a URL, dial, write an
    /// SMS), in order, for the host to show: "open URL", "dial NUMBER", "sms NUMBERS: TEXT".
    /// Lock Actions while reading it from another thread.
    /// </summary>
    public static class StandInDevice
    {
        public static List<string> Actions { get; } = new List<string>();

        /// <summary>Raised with each action as it is recorded.</summary>
        public static event Action<string> ActionRecorded;

        internal static void Record(string action)
        {
            lock (Actions)
            {
                Actions.Add(action);
            }
            ActionRecorded?.Invoke(action);
        }
    }

    public static class Launcher
    {
        /// <summary>Opens the URL in the app the device picks for it.</summary>
        public static Task OpenAsync(string uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            StandInDevice.Record("open " + new Uri(uri).AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        /// <summary>Opens the dialer with the number filled in.</summary>
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }
            StandInDevice.Record("dial " + number.Trim());
        }
    }

    public static class Sms
    {
        /// <summary>Opens the SMS editor with the message filled in; the user sends it.</summary>
        public static Task ComposeAsync(SmsMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            string to = message.Recipients == null ? "" : string.Join(",", message.Recipients);
            StandInDevice.Record("sms " + to + ": " + message.Body);
            return Task.CompletedTask;
        }
    }

    public class SmsMessage
    {
        public SmsMessage(string body, string recipient)
        {
            Body = body;
            Recipients = new List<string>();
            if (!string.IsNullOrWhiteSpace(recipient))
            {
                Recipients.Add(recipient.Trim());
            }
        }

        public string Body { get; set; }

        public List<string> Recipients { get; set; }
    }
}
