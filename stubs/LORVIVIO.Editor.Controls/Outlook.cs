// Stand-in for the Outlook interop (LORVIVIO.Interop.Microsoft.Office, .Outlook): records the mail it is
// given and, on Display, writes it (recipients, subject, body, attachment paths) as a text file in the
// temp folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace LORVIVIO.Interop.Microsoft.Office
{
    public static class COMWrapper
    {
        /// <summary>
        /// The object as the interface type; the stand-in's objects already implement it.
        /// </summary>
        public static object Wrap(object comObject, Type type)
        {
            return comObject;
        }
    }
}

namespace LORVIVIO.Interop.Microsoft.Office.Outlook
{
    public enum OlItemType
    {
        olMailItem,
    }

    public enum OlAttachmentType
    {
        olByValue = 1,
    }

    public interface IApplication : IDisposable
    {
        object CreateItem(OlItemType type);
    }

    public static class OutlookApplication
    {
        public static IApplication Create()
        {
            return new Application();
        }

        private class Application : IApplication
        {
            public object CreateItem(OlItemType type)
            {
                return new MailItem();
            }

            public void Dispose()
            {
            }
        }
    }

    public class Recipients : List<string>
    {
        public void ResolveAll()
        {
        }
    }

    public class Attachments : List<string>
    {
        public void Add(string Source, int Type, int Position, string DisplayName)
        {
            Add(Source);
        }
    }

    public interface IMailItem : IDisposable
    {
        Recipients Recipients { get; }
        Attachments Attachments { get; }
        string Subject { get; set; }
        string Body { get; set; }
        void Save();
        void Display(bool modal);
    }

    internal class MailItem : IMailItem
    {
        public Recipients Recipients { get; } = new Recipients();
        public Attachments Attachments { get; } = new Attachments();
        public string Subject { get; set; }
        public string Body { get; set; }

        public void Save()
        {
        }

        /// <summary>
        /// Writes the mail to a text file in the temp folder.
        /// </summary>
        public void Display(bool modal)
        {
            string path = Path.Combine(Path.GetTempPath(), string.Format("mail_{0:yyyyMMdd_HHmmss_fff}.txt", DateTime.UtcNow));
            File.WriteAllText(path, string.Format("To: {0}\nSubject: {1}\nAttachments: {2}\n\n{3}",
                string.Join("; ", Recipients), Subject, string.Join("; ", Attachments), Body));
        }

        public void Dispose()
        {
        }
    }
}
