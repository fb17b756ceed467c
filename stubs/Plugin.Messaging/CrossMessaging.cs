// Stand-in for Plugin.Messaging: the phone can write mails and make calls; a call is printed to
// standard output instead of dialled.
using System;

namespace Plugin.Messaging
{
    public interface IEmailTask
    {
        bool CanSendEmail { get; }
    }

    public interface IPhoneCallTask
    {
        bool CanMakePhoneCall { get; }

        void MakePhoneCall(string number);
    }

    public interface IMessaging
    {
        IEmailTask EmailMessenger { get; }

        IPhoneCallTask PhoneDialer { get; }
    }

    public static class CrossMessaging
    {
        public static IMessaging Current { get; } = new Messaging();

        private class Messaging : IMessaging, IEmailTask, IPhoneCallTask
        {
            public IEmailTask EmailMessenger => this;

            public IPhoneCallTask PhoneDialer => this;

            public bool CanSendEmail => true;

            /// <summary>
            /// Both abilities are fixed at true here, whatever the phone can really do.
            /// </summary>
            public bool CanMakePhoneCall => true;

            public void MakePhoneCall(string number)
            {
                if (string.IsNullOrWhiteSpace(number))
                {
                    throw new ArgumentException("No phone number to call.", nameof(number));
                }
                Console.WriteLine($"[Phone] Calling {number}.");
            }
        }
    }
}
