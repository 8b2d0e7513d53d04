/*
 * Appends timestamped lines to a log file per day in isolated storage, and reads those files back
 * for diagnostics. Every static Write overload funnels into one lazily built instance. Its
 * constructor first prunes old files and then opens the file named for the current day; that name
 * and stream stay fixed from then on. One static lock serializes lazy creation, writing and
 * reading of the open file, so reads of the live file see a consistent position.
 * GetDiagnosticLogMessage builds a size-bounded report from GetLogFiles, which reads each file
 * through ReadLogFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Threading;

namespace Snotify.Common
{
    public class Log
    {
        private const string LOG_DIR = "Logs/";

        /// <summary>
        /// Shared by Get, WriteLine and ReadLogFile, so one object guards both instance creation
        /// and access to the open stream.
        /// </summary>
        private static readonly object LockObject = new object();
        private const int MAXNUMBEROFLOGFILES = 10;

        /// <summary>
        /// Messages with a level above this are dropped. Normal, Debug, Information and Development
        /// all equal 1, so the default passes everything except Verbose.
        /// </summary>
        public static DeviceLogLevel CurrentDeviceLogLevel = DeviceLogLevel.Normal;
        /// <summary>
        /// Appended after the date to form the file name, and it only takes effect if set before
        /// the first call to Get builds the instance.
        /// </summary>
        public static string Identifier = "";

        private static Log _log;
        private string _currentLogName;
        /// <summary>
        /// Stays open for the life of the instance: WriteLine appends through _streamWriter, and
        /// ReadLogFile reads the live file through this same stream.
        /// </summary>
        private Stream _currentLogStream;
        private StreamWriter _streamWriter;

        public static void Write(DeviceLogLevel logLevel, Exception exception)
        {
            Write(logLevel, null, exception);
        }

        public static void Write(DeviceLogLevel logLevel, object type, Exception exception)
        {
            // A null exception writes nothing at all.
            if (exception == null)
                return;
            Write(logLevel, type, exception.ToString());
        }

        public static void Write(DeviceLogLevel logLevel, string msg)
        {
            Write(logLevel, null, msg);
        }

        public static void Write(DeviceLogLevel logLevel, object type, string msg)
        {
            var typeName = "";
            if (type != null)
            {
                // Uses the runtime class of the passed object. For an instance of
                // Snotify.Common.Log this gives "Snotify.Common.Log: ", and cutting after the last
                // dot leaves "Log: ".
                typeName = type.GetType().FullName + ": ";
                typeName = typeName.Substring(typeName.LastIndexOf('.') + 1);
            }
            Get().WriteLine(logLevel, typeName + msg);
        }

        public static Log Get()
        {
            // Checked again inside the lock, so two threads arriving at once build one instance.
            if (_log == null)
            {
                lock (LockObject)
                {
                    if (_log == null)
                    {
                        // Pruning runs before the new file is opened, so today's file, if it
                        // already exists, counts among the kept ones.
                        RemoveOldLogFiles();
                        _log = new Log();
                    }
                }
            }

            return _log;
        }

        private Log()
        {
            // Starts at attempt 0 with a limit of 3, which gives up to four tries.
            TryCreateStream(0, 3);
        }

        /// <summary>
        /// On any failure it sleeps 100 ms and recurses with the next attempt number until
        /// currentAttemp reaches attemps. If every try fails, _streamWriter stays null and
        /// WriteLine drops all lines without notice.
        /// </summary>
        private void TryCreateStream(int currentAttemp, int attemps)
        {
            try
            {
                var storage = IsolatedStorageFile.GetUserStoreForApplication();

                if (!storage.DirectoryExists(LOG_DIR))
                {
                    // The directory is created as "Logs", without the trailing slash.
                    storage.CreateDirectory(LOG_DIR.Trim('/'));
                }

                _currentLogName = DateTime.Now.ToString("yyyy-MM-dd") + Identifier + ".log";

                var fileName = LOG_DIR + _currentLogName;
                if (storage.FileExists(fileName))
                {
                    _currentLogStream = storage.OpenFile(fileName, 
                        FileMode.Open, FileAccess.ReadWrite);
                    // Seeking to the end makes new lines append to an existing file instead of
                    // overwriting it from the start.
                    _currentLogStream.Position = _currentLogStream.Length;
                }
                else
                {
                    _currentLogStream = storage.OpenFile(fileName,
                        FileMode.Create, FileAccess.ReadWrite);
                }

                _streamWriter = new StreamWriter(_currentLogStream);
            }
            catch (Exception)
            {
                Thread.Sleep(100);
                if (currentAttemp < attemps)
                    TryCreateStream(++currentAttemp, attemps);
            }
        }

        public void WriteLine(DeviceLogLevel deviceLogLevel, string msg)
        {
            // Any failure while writing is swallowed, so this method does not throw to its caller.
            try
            {
                // The level filter runs before the lock is taken, so dropped messages never wait
                // on other threads.
                if (deviceLogLevel > CurrentDeviceLogLevel)
                    return;


                lock (LockObject)
                {
                    if (_streamWriter != null)
                    {
                        var timestamp = DateTime.Now.ToString(@"HH:mm:ss");
                        var data = timestamp + " " + msg;

                        _streamWriter.WriteLine(data);
                        // Flushing after each line keeps the file contents current for
                        // ReadLogFile.
                        _streamWriter.Flush();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Names sort as text, so the yyyy-MM-dd prefix puts the newest date first. Deleting from
        /// index MAXNUMBEROFLOGFILES - 1 onward keeps the first nine. Example: with 12 files,
        /// indices 9 to 11, the three oldest, are removed.
        /// </summary>
        private static void RemoveOldLogFiles()
        {
            var storage = IsolatedStorageFile.GetUserStoreForApplication();
            if (storage.DirectoryExists(LOG_DIR))
            {
                // GetFileNames returns bare names, which is why LOG_DIR is prefixed again for
                // DeleteFile.
                var files = IsolatedStorageFile.GetUserStoreForApplication().GetFileNames(LOG_DIR + "*")
                    .OrderByDescending(x => x).ToArray();

                if (files.Length >= MAXNUMBEROFLOGFILES)
                {
                    for (int i = MAXNUMBEROFLOGFILES - 1; i < files.Length; i++)
                    {
                        storage.DeleteFile(LOG_DIR + files[i]);
                    }
                }
            }
        }

        public string GetDiagnosticLogMessage(int maxCharacters)
        {
            var count = 0;

            var sb = new StringBuilder();

            // Only files under 1 MB are included, taken newest name first.
            foreach (var file in GetLogFiles(1024 * 1024).OrderByDescending(x => x.Filename))
            {
                AppendAndCount(ref sb, ref count, "");
                AppendAndCount(ref sb, ref count, file.Filename);
                AppendAndCount(ref sb, ref count, "-----");

                // Six characters stay reserved, and no single file may take more than half the
                // budget. Example: maxCharacters 1000 and 25 counted header characters give
                // charsLeft 969 and take 500, so a 2000-character file contributes "..." plus its
                // last 500 characters.
                var charsLeft = maxCharacters - count - 6;
                var take = Math.Min(charsLeft, maxCharacters / 2);

                if (file.Content.Length < take)
                {
                    AppendAndCount(
                        ref sb, ref count,
                        file.Content);
                }
                else
                {
                    // A negative take is clamped to 0, and Substring at the very end then yields
                    // an empty string, so only "..." is added.
                    AppendAndCount(
                        ref sb, ref count,
                        "..." +
                            file.Content.Substring(file.Content.Length - Math.Max(take, 0))
                        );
                }

                // This sample header measures 31 characters, and once fewer than that remain no
                // further file is started.
                if (maxCharacters - count < ("\r\nyyyy-MM-dd_Agent.log\r\n-----\r\n").Length)
                    break;
            }

            return sb.ToString();
        }

        private static void AppendAndCount(ref StringBuilder sb, ref int count, string msg)
        {
            sb.AppendLine(msg);
            // Each line break is counted as two characters, whatever AppendLine actually writes.
            count += msg.Length + "\r\n".Length;
        }

        /// <summary>
        /// The size check compares characters of decoded text, not bytes. Files at or above the
        /// limit are left out entirely rather than cut short. Unlike ListLogFiles, this method does
        /// not first check that the directory exists.
        /// </summary>
        public List<LogFile> GetLogFiles(int maxSizePerFile)
        {
            var files = new List<LogFile>();
            var storage = IsolatedStorageFile.GetUserStoreForApplication();

            foreach (var filename in storage.GetFileNames(LOG_DIR + "*"))
            {
                var content = ReadLogFile(filename);
                if (content.Length < maxSizePerFile)
                {
                    files.Add(new LogFile
                    {
                        Filename = filename,
                        Content = content
                    });
                }
            }

            return files;
        }

        public string ReadLogFile(string logFile)
        {
            lock (LockObject)
            {
                var storage = IsolatedStorageFile.GetUserStoreForApplication();

                string content = null;
                // Names from GetFileNames carry no directory, so this comparison matches against
                // the bare name of the open file.
                if (logFile == _currentLogName)
                {
                    var logPosition = _currentLogStream.Position;

                    _currentLogStream.Position = 0;
                    // The reader is not disposed, because disposing it would close the shared
                    // stream that WriteLine still writes to. The saved position is restored
                    // afterwards so that later lines still append at the end.
                    var readBuffer = new StreamReader(_currentLogStream);
                    content = readBuffer.ReadToEnd();

                    _currentLogStream.Position = logPosition;
                }
                else
                {
                    using (Stream r = storage.OpenFile(LOG_DIR + logFile, FileMode.Open, FileAccess.Read))
                    {
                        using (var readBuffer = new StreamReader(r))
                        {
                            content = readBuffer.ReadToEnd();
                        }
                    }
                }
                return content;
            }
        }

        public IEnumerable<string> ListLogFiles()
        {
            var storage = IsolatedStorageFile.GetUserStoreForApplication();
            if (!storage.DirectoryExists(LOG_DIR))
                return new List<string>();

            return storage.GetFileNames(LOG_DIR + "*");
        }
    }

    public class LogFile
    {
        public string Filename { get; set; }
        public string Content { get; set; }
    }

    public enum DeviceLogLevel
    {
        Error = 0,
        Normal = 1,
        Debug = 1,
        Information = 1,
        Development = 1,
        Verbose = 2
    }
}
