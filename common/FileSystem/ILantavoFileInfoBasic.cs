using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using De.Lantavo.Exceptions;

namespace De.Lantavo.Common.FileSystem
{
    /// <summary>
    /// The basic facts of a file that is transferred or detected.
    /// </summary>
    public interface ILantavoFileInfoBasic
    {
        string FullPath { get; }

        /// <summary>
        /// The path as the user is shown it.
        /// </summary>
        string DisplayFullPath { get; }

        /// <summary>
        /// The hash of the file's content, by which client and server know a file.
        /// </summary>
        string Fingerprint { get; }

        long Size { get; }
    }

    /// <summary>
    /// A file of the local file system.
    /// </summary>
    public interface ILantavoFileInfo : ILantavoFileInfoBasic
    {
        bool Exists { get; }

        /// <summary>
        /// Deletes the file if it exists.
        /// </summary>
        void Delete();

        /// <summary>
        /// Copies the file, creating the destination's directory.
        /// </summary>
        void CopyTo(string destinationPath, bool overwrite);

        Stream OpenRead();

        /// <summary>
        /// Creates the file, and its directory, or empties it.
        /// </summary>
        Stream Create();
    }

    /// <summary>
    /// Gives access to the local file system. Its files throw LantavoAccessException where access
    /// is denied and LantavoPathException for a path that is not valid.
    /// </summary>
    public interface ILantavoFileSystemFactory
    {
        ILantavoFileInfo CreateFileInfo(string path);

        bool IsOnRemovableDevice(string path);
    }

    /// <summary>
    /// The facts of a file as client and server exchange them.
    /// </summary>
    public class LantavoFileInfoBasic : ILantavoFileInfoBasic
    {
        public LantavoFileInfoBasic()
        {
        }

        /// <summary>
        /// A file of the given type at path, shown with its original name.
        /// </summary>
        public LantavoFileInfoBasic(De.Lantavo.Common.Model.LantavoScanFileType fileType, string path, long size, string originalFileName)
        {
            FileType = fileType;
            FullPath = path;
            Size = size;
            DisplayFullPath = originalFileName;
        }

        public De.Lantavo.Common.Model.LantavoScanFileType FileType { get; set; }

        public string FullPath { get; set; }

        public string DisplayFullPath { get; set; }

        public string Fingerprint { get; set; }

        public long Size { get; set; }

        public static LantavoFileInfoBasic CreateFrom(ILantavoFileInfoBasic fileInfo)
        {
            return new LantavoFileInfoBasic { FullPath = fileInfo.FullPath, DisplayFullPath = fileInfo.DisplayFullPath, Fingerprint = fileInfo.Fingerprint, Size = fileInfo.Size };
        }
    }

    /// <summary>
    /// How the receiver of a file is to detect its details.
    /// </summary>
    public class LantavoFileDetectionOption
    {
        public LantavoFileDetectionOption()
        {
        }

        public LantavoFileDetectionOption(Guid templateId, bool detectColor)
        {
            TemplateId = templateId;
            DetectColor = detectColor;
        }

        public Guid TemplateId { get; set; }

        public bool DetectColor { get; set; }
    }

    /// <summary>
    /// The file system of this machine, through System.IO.
    /// </summary>
    public sealed class LantavoFileSystemFactory : ILantavoFileSystemFactory
    {
        public ILantavoFileInfo CreateFileInfo(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }
            return new LantavoFileInfo(path);
        }

        public bool IsOnRemovableDevice(string path)
        {
            var fullPath = LantavoFileInfo.Guard(() => Path.GetFullPath(path));
            var drive = DriveInfo.GetDrives().Where(x => fullPath.StartsWith(x.RootDirectory.FullName, StringComparison.Ordinal))
                .OrderByDescending(x => x.RootDirectory.FullName.Length).FirstOrDefault();
            return drive != null && drive.DriveType == DriveType.Removable;
        }
    }

    internal sealed class LantavoFileInfo : ILantavoFileInfo
    {
        private readonly FileInfo _file;
        private string _fingerprint;

        public LantavoFileInfo(string path)
        {
            _file = Guard(() => new FileInfo(path));
        }

        public string FullPath => _file.FullName;

        public string DisplayFullPath => _file.FullName;

        public string Fingerprint
        {
            get
            {
                if (_fingerprint == null)
                {
                    using (var stream = OpenRead())
                    using (var sha = SHA256.Create())
                    {
                        _fingerprint = sha.ComputeHash(stream).ByteArrayToHexString(string.Empty);
                    }
                }
                return _fingerprint;
            }
        }

        public long Size => Guard(() => { _file.Refresh(); return _file.Length; });

        public bool Exists
        {
            get
            {
                _file.Refresh();
                return _file.Exists;
            }
        }

        public void Delete() => Guard(() =>
        {
            if (Exists)
            {
                _file.Delete();
            }
            return true;
        });

        public void CopyTo(string destinationPath, bool overwrite) => Guard(() =>
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destinationPath)));
            return _file.CopyTo(destinationPath, overwrite);
        });

        public Stream OpenRead() => Guard(() => _file.OpenRead());

        public Stream Create() => Guard(() =>
        {
            _file.Directory.Create();
            return (Stream)_file.Create();
        });

        internal static T Guard<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new LantavoAccessException(ex.Message, ex);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException)
            {
                throw new LantavoPathException(ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// A folder of the local file system.
    /// </summary>
    public interface ILantavoDirectoryInfo
    {
    }

    /// <summary>
    /// The access of the file system to one mailbox.
    /// </summary>
    public interface ILantavoMailboxModule
    {
    }
}
