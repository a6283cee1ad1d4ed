using System;
using System.Text.RegularExpressions;

namespace De.Lantavo.Common.Model
{
    public enum LantavoMailboxType
    {
        Folder,
        Network
    }

    public enum LantavoCustomUploadCategory
    {
        Undefined,
        ScanFile,
        JobFile
    }

    /// <summary>
    /// A file or folder in a mailbox. Path is relative to the mailbox's folder, empty for the
    /// mailbox's root, with '/' between its parts.
    /// </summary>
    public class LantavoMailboxObject
    {
        public int MailboxId { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public bool IsDirectory { get; set; }

        public long Size { get; set; }
    }

    public class LantavoMailboxException : Exception
    {
        public LantavoMailboxException(string message)
            : base(message)
        {
        }
    }
}

namespace De.Lantavo.Common
{
    using De.Lantavo.Common.Model;

    /// <summary>
    /// A mailbox of the server: a folder of the server that holds files for clients.
    /// </summary>
    public class LantavoMailboxInfo : LantavoListEntry
    {
        public LantavoMailboxType MailboxType { get; set; }

        /// <summary>
        /// The mailbox's folder on the server; the server chooses one for a new mailbox without it.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// The number that the next file named by a naming schema gets.
        /// </summary>
        public int NamingSchemaCounter { get; set; }

        /// <summary>
        /// Replaces each run of '#' in schema by the counter, padded with zeros to the run's
        /// length ("scan_###" and 4 give "scan_004"). The flag tells whether schema had a run.
        /// </summary>
        public static Tuple<string, bool> ExpandNamingSchema(string schema, int counter)
        {
            var expanded = Regex.Replace(schema, "#+", match => counter.ToString().PadLeft(match.Length, '0'));
            return Tuple.Create(expanded, expanded != schema);
        }
    }
}
