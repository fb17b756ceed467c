// Stand-in for Xamarin.Essentials: the phone's mail app. A composed mail is printed to standard
// output, as the rider would see it before sending it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class EmailAttachment
    {
        public EmailAttachment(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public List<string> To { get; set; } = new List<string>();

        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public static class Email
    {
        /// <summary>
        /// This prints the recipients, subject and attachment paths instead of opening the phone's
        /// mail composer. A missing attachment file throws before anything is printed.
        /// </summary>
        public static Task ComposeAsync(EmailMessage message)
        {
            foreach (var attachment in message.Attachments)
            {
                if (!File.Exists(attachment.FullPath))
                {
                    throw new FileNotFoundException("The file to attach is missing.", attachment.FullPath);
                }
            }
            Console.WriteLine($"[Mail] To: {string.Join(", ", message.To)}");
            Console.WriteLine($"[Mail] Subject: {message.Subject}");
            foreach (var attachment in message.Attachments)
            {
                Console.WriteLine($"[Mail] Attachment: {attachment.FullPath}");
            }
            return Task.CompletedTask;
        }
    }
}
