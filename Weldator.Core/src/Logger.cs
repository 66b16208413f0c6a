/*
 * Queues log entries as XML strings and writes them from one background thread into size-limited
 * files in one folder. Callers get a Prefix through Info, Error or the string indexer; it checks
 * the enable flags, builds a whole <LOG> element and enqueues it on the shared ConcurrentQueue.
 * The writer thread opens the current file, checks its size, waits for entries, appends them and
 * closes it, moving to the next index past MaxLengthFile and deleting the lowest-indexed files
 * once MaxFile are counted. Constructors set folder and flags, then InitFile picks the file to
 * continue, then the thread starts; Dispose stops the loop and waits for it to end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
namespace Weldator.Core {
    public class Logger : IDisposable {
        /// <summary>
        /// Size in bytes at which the writer moves to a new file; 1024 * 1024 is one mebibyte.
        /// </summary>
        private int m_MaxLengthFile = 1024 * 1024;
        private bool m_IsEnable = true;
        private bool m_IsInformation = false;
        private bool m_IsDetail = false;
        private bool m_IsError = true;
        /// <summary>
        /// File names are built by plain concatenation onto this folder, which is why the
        /// constructor forces a trailing slash onto a given path.
        /// </summary>
        private string m_Directory = AppDomain.CurrentDomain.BaseDirectory;
        private string m_FileName = null;
        private string m_FullFileName;
        /// <summary>
        /// Written as the ---N suffix of the current file and raised by one at each rollover.
        /// </summary>
        private int m_IndexFile = 1;
        private int m_MaxFile = 100;
        /// <summary>
        /// Number of matching log files, set by InitFile, raised at each rollover and compared with
        /// m_MaxFile to decide when old files are deleted.
        /// </summary>
        private int m_CountFile = 1;
        private Thread m_ThreadWriteFile;
        /// <summary>
        /// Hand-off between callers and the writer thread: Prefix.AddLog enqueues finished XML
        /// strings and only the writer thread dequeues them, in order.
        /// </summary>
        private ConcurrentQueue<string> m_Queue;
        /// <summary>
        /// Set before the thread starts and cleared by Dispose to end the writer loop.
        /// </summary>
        private bool m_IsContinueThread;
        private Prefix m_Prefix;
        private ConcurrentDictionary<string, Prefix> m_Prefixes;
        /// <summary>
        /// Accepts LOG---, a name part of at least two characters that does not start with a space
        /// or dot, does not end with a dot and has none of &lt; &gt; : " / \ | ? * or the
        /// characters \x00-\x19, then ---, four digits and five underscore-led two-digit groups as
        /// in the yyyy_MM_dd_hh_mm_ss names built below, an optional ---N captured as Index, and
        /// .xml.
        /// </summary>
        private Regex m_FilePattern = new Regex(@"^LOG\-\-\-[^\x00-\x19\<\>\:\""\/\\\|\?\*\x20\.][^\x00-\x19\<\>\:\""\/\\\|\?\*]*[^\x00-\x19\<\>\:\""\/\\\|\?\*\.]\-\-\-\d{4}(_\d{2}){5}(\-\-\-(?<Index>\d+))?\.xml$");
        /// <summary>
        /// Shared setup for both public constructors: creates the queue, the writer thread without
        /// starting it, and the default Prefix with no prefix. Options, then InitFile, then Start
        /// must follow in that order, because the thread reads m_FullFileName on its first pass.
        /// </summary>
        private Logger(string FileName) {
            m_FileName = FileName;
            m_IndexFile = 1;
            m_MaxFile = 100;
            m_CountFile = 1;

            m_Queue = new ConcurrentQueue<string>();

            m_ThreadWriteFile = new Thread(ThreadFunctionWriteToFileFromQueue);
            m_ThreadWriteFile.IsBackground = true;
            m_IsContinueThread = true;

            m_Prefix = new Prefix(null, this);
        }
        /// <summary>
        /// Sets m_FullFileName, m_CountFile and m_IndexFile from the log files already in the
        /// folder, so a restarted logger appends to its newest file instead of starting at 1.
        /// Directory.GetFiles throws DirectoryNotFoundException if the folder is missing, and that
        /// leaves the constructor.
        /// </summary>
        private void InitFile() {
            // The search pattern is wider than m_FilePattern, so entries are filtered again by the
            // regex below; only the file name is kept.
            var fls = System.IO.Directory.GetFiles(m_Directory, "LOG---" + m_FileName + "*.xml").Select(n => Path.GetFileName(n)).ToList();
            if (fls.Count > 0) {
                // A matching name with no ---N index counts as index 0.
                var lstFile = fls.Select(n => m_FilePattern.Match(n)).Where(n => n.Success).Select(n => new { Value = n.Value, index = n.Groups["Index"].Success ? Int32.Parse(n.Groups["Index"].Value) : 0 });
                // Counts only names the regex accepts, not everything the wildcard listed.
                m_CountFile = lstFile.Count();
                if (m_CountFile > 0) {
                    // With ---1, ---2 and ---7 present the index becomes 7 and that file is
                    // reopened for appending; the next rollover then makes ---8.
                    m_IndexFile = lstFile.Max(n => n.index);
                    var lastFileName = lstFile.First(n => n.index == m_IndexFile).Value;

                    // Any folder part of m_FileName up to its last separator is put back in front
                    // of the bare matched name.
                    m_FullFileName = m_Directory + m_FileName.Substring(0, m_FileName.LastIndexOf(Path.DirectorySeparatorChar) + 1) + lastFileName;
                }
                else {
                    // Files were listed but none matched, so the count restarts at 1 and a fresh
                    // ---1 name is made from the current time.
                    m_CountFile = 1;
                    m_FullFileName = $"{m_Directory}LOG---{m_FileName}---{DateTime.Now:yyyy_MM_dd_hh_mm_ss}---1.xml";
                }
            }
            else {
                m_FullFileName = $"{m_Directory}LOG---{m_FileName}---{DateTime.Now:yyyy_MM_dd_hh_mm_ss}---1.xml";
            }
        }
        /// <summary>
        /// Info and Error hand out the same unprefixed Prefix object, seen through different
        /// interfaces.
        /// </summary>
        public IPrefixInformation Info { get => m_Prefix; }
        public IPrefixError Error { get => m_Prefix; }
        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether log allows saving information.
        /// </summary>
        /// <value>
        /// true if it allows information messages; otherwise, false
        /// </value>
        public Boolean IsInformation {
            // Each level getter is ANDed with m_IsEnable, so clearing IsEnable, as the writer
            // thread does after a file error, reports every level off while the stored level
            // values keep what was set.
            get { return m_IsInformation && m_IsEnable; }
            set { m_IsInformation = value; }
        }
        public Boolean IsDetail {
            get { return m_IsDetail && m_IsEnable; }
            set { m_IsDetail = value; }
        }
        public Boolean IsError {
            get { return m_IsError && m_IsEnable; }
            set { m_IsError = value; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether logs can be recorded.
        /// </summary>
        /// <value>
        /// true if it allows information and error messages; otherwise, false
        /// </value>
        public Boolean IsEnable {
            get { return m_IsEnable; }
            set { m_IsEnable = value; }
        }
        /// <summary>
        /// Определяет максимальное количество файлов
        /// </summary>
        public Int32 MaxFile {
            // At a rollover, once the counted files reach this value the lowest-indexed ones are
            // deleted until fewer remain.
            get { return m_MaxFile; }
            set { m_MaxFile = value; }
        }
        /// <summary>
        /// Determines the maximum size of a file in bytes
        /// </summary>
        public Int32 MaxLengthFile {
            // Checked against the file length when the writer opens a file, before it appends the
            // next batch.
            get { return m_MaxLengthFile; }
            set { m_MaxLengthFile = value; }
        }
        /// <summary>
        /// Путь к директории размещения Log-файла.
        /// </summary>
        public String Directory { get => m_Directory; }
        /// <summary>
        /// Nаименовать файла.
        /// </summary>
        public String FileName { get => m_FileName; }
        /// <summary>
        /// Creates the dictionary on first use and keeps one Prefix per name, so repeated lookups
        /// return the same object; a null name throws ArgumentNullException from the dictionary.
        /// </summary>
        public IPrefix this[String prefix] {
            get {
                if (m_Prefixes == null) {
                    m_Prefixes = new ConcurrentDictionary<string, Prefix>();
                }
                if (m_Prefixes.ContainsKey(prefix)) {
                    return m_Prefixes[prefix];
                }
                else {
                    Prefix _Prefix = new Prefix(prefix, this);
                    m_Prefixes.TryAdd(prefix, _Prefix);
                    return _Prefix;
                }
            }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="Logger"/> class.
        /// </summary>
        public Logger() : this("LOG") {
            // Uses "LOG" as the name part, giving files such as LOG---LOG---<timestamp>---1.xml in
            // the application base folder.
            InitFile();

            m_ThreadWriteFile.Start();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Logger"/> class.
        /// </summary>
        /// <param name="fileName">Имя файла лога</param>
        /// <param name="directoryPath">Путь к директории файла лога</param>
        /// <param name="maxLengthFile">Максимальный размер файла лога, элемент конфигурации</param>
        /// <param name="maxFile">максимальное количество файлов лога, элемент конфигурации</param>
        /// <param name="enable">Пишется ли лог, элемент конфигурации</param>
        /// <param name="error">Пишутся ли ошибки, элемент конфигурации</param>
        /// <param name="information">Пишется ли информация, элемент конфигурации</param>
        public Logger(String fileName, String directoryPath = default, Int32? maxLengthFile = default, Int32? maxFile = default, Boolean? enable = default, Boolean? error = default, Boolean? information = default, Boolean? detail = default) : this(fileName) {
            // Normalises the folder: trims it, adds a trailing slash and drops one leading slash
            // or backslash, so " logs " becomes "logs/" under BaseDirectory.
            if (!String.IsNullOrEmpty(directoryPath)) {
                if (directoryPath.Trim().Last() != '/' && directoryPath.Trim().Last() != '\\') {
                    directoryPath = directoryPath.Trim() + "/";
                }
                if (directoryPath.Trim().First() == '/' || directoryPath.Trim().First() == '\\') {
                    directoryPath = directoryPath.Trim().Remove(0, 1);
                }

                // A path containing ':' is taken as a drive-rooted path and used as given; any
                // other path is placed under the application base folder, so "/var/log" also ends
                // up as BaseDirectory plus "var/log/".
                if (!(directoryPath.IndexOf(':') < 0)) {
                    m_Directory = directoryPath;
                }
                else {
                    m_Directory = AppDomain.CurrentDomain.BaseDirectory + directoryPath;
                }
            }
            // Each optional setting overrides its field default only when given, and all are
            // applied before InitFile and the thread start so the writer sees them from its first
            // pass.
            if (maxLengthFile.HasValue) {
                m_MaxLengthFile = maxLengthFile.Value;
            }
            if (maxFile.HasValue) {
                m_MaxFile = maxFile.Value;
            }
            if (enable.HasValue) {
                m_IsEnable = enable.Value;
            }
            if (error.HasValue) {
                m_IsError = error.Value;
            }
            if (information.HasValue) {
                m_IsInformation = information.Value;
            }
            if (detail.HasValue) {
                m_IsDetail = detail.Value;
            }

            InitFile();

            m_ThreadWriteFile.Start();
        }
        #endregion

        /// <summary>
        /// Writer loop run on the background thread; a pass either opens the file or, with a file
        /// open, writes the whole queue and closes it, so the file is reopened for each batch.
        /// </summary>
        private void ThreadFunctionWriteToFileFromQueue() {
            String strLog;
            StreamWriter streamWriter = default;
            SpinWait wait = default;
            Boolean failed = false;
            do {
                if (streamWriter == default(StreamWriter)) {
                    Int32 i = 3;
                    try {
                        // Append mode continues the file InitFile chose; an IOException leaves the
                        // writer null so opening is tried again on the next pass, while any other
                        // exception turns logging off and sets failed.
                        streamWriter = new StreamWriter(m_FullFileName, true, Encoding.UTF8);
                    }
                    catch (IOException) { if (i-- == 0) { failed = true; m_IsEnable = false; } }
                    catch (Exception) { failed = true; m_IsEnable = false; }
                }
                else {

                    // Drains everything queued so far; each successful write clears failed.
                    while (m_Queue.TryDequeue(out strLog)) {
                        failed = false;
                        try {
                            streamWriter.Write(strLog);
                        }
                        catch (Exception) {
                            // On a write error logging is turned off and draining stops; entries
                            // not yet dequeued stay in the queue.
                            m_IsEnable = false;
                            failed = true;
                            break;
                        }
                    }

                    try {
                        // Closing after each batch means the next pass must open the file again,
                        // which is where the size check below happens.
                        streamWriter.Flush();
                        streamWriter.Close();
                    }
                    catch (Exception) {
                        m_IsEnable = false;
                        failed = true;
                    }
                    streamWriter = default;
                }
                // True only on a pass that just opened the file, since the write branch nulls the
                // writer; the length is that of the existing file before the batch is appended.
                if (streamWriter?.BaseStream.Length >= m_MaxLengthFile) {
                    streamWriter.Flush();
                    streamWriter.Close();

                    ++m_IndexFile;
                    ++m_CountFile;
                    // The new name carries the current time and the raised index, e.g. index 7
                    // becomes LOG---<name>---<timestamp>---8.xml; the file itself is created by
                    // the next open.
                    m_FullFileName = $"{m_Directory}LOG---{m_FileName}---{DateTime.Now:yyyy_MM_dd_hh_mm_ss}---{m_IndexFile}.xml";
                    // The folder is rescanned so the count reflects the files on disk; the new
                    // file is not in the list because it does not exist yet.
                    if (m_CountFile >= m_MaxFile) {
                        var fls = System.IO.Directory.GetFiles(m_Directory, "LOG---" + m_FileName + "*.xml").Select(n => Path.GetFileName(n)).ToList();
                        if (fls.Count > 0) {
                            var lstFile = fls.Select(n => m_FilePattern.Match(n)).Where(n => n.Success).Select(n => new { Value = n.Value, index = n.Groups["Index"].Success ? Int32.Parse(n.Groups["Index"].Value) : 0 }).ToList();
                            m_CountFile = lstFile.Count;
                            if (m_CountFile > 0) {
                                do {
                                    // A file whose name has no ---N counts as index 0 and goes
                                    // first; with MaxFile 100 and files ---1 to ---100, only ---1
                                    // is deleted, leaving 99 before the new file is made.
                                    var lowestIndex = lstFile.Min(n => n.index);
                                    var oldestFile = lstFile.First(n => n.index == lowestIndex);
                                    File.Delete(m_Directory + oldestFile.Value);
                                    lstFile.Remove(oldestFile);
                                    --m_CountFile;
                                } while (m_CountFile >= m_MaxFile);
                            }
                        }
                    }

                    // Null so the next pass opens the new name.
                    streamWriter = default;
                }

                if (failed) {
                    // A failed open or write waits five seconds before the loop tries again.
                    Thread.Sleep(5000);
                }
                // Busy-waits with SpinWait until entries arrive or Dispose clears the flag; after
                // Dispose the loop goes on until the queue is written.
                while (m_Queue.IsEmpty && m_IsContinueThread) {
                    wait.SpinOnce();
                }

            } while (m_IsContinueThread || (!failed && !m_Queue.IsEmpty));
            // Closes a writer opened on the final pass that found nothing left to write.
            streamWriter?.Close();
        }
        
        /// <summary>
        /// Signals the writer thread to stop and waits while it writes the entries still queued.
        /// </summary>
        public void Dispose() {
            m_IsContinueThread = false;
            // Makes the cleared flag visible to the writer thread, whose loops read the plain
            // field.
            Thread.MemoryBarrier();
            // Blocks with no timeout; the loop ends once the flag is clear and the queue is empty
            // or the last pass failed, so after a failure queued entries can remain unwritten.
            m_ThreadWriteFile.Join();
        }

        /// <summary>
        /// One logging front end, either unprefixed or bound to a name; it builds complete entries
        /// and hands them to the owning Logger's queue.
        /// </summary>
        private class Prefix : IPrefix, IPrefixError, IError, IPrefixInformation, IInformation {
            private String m_Prefix;
            private Logger m_Logger;

            /// <summary>
            /// A null or empty prefix lets each call's prefix argument be used instead.
            /// </summary>
            public Prefix(String prefix, Logger logger) {
                m_Prefix = prefix;
                m_Logger = logger;
            }

            public IInformation Info { get => this; }
            public IError Error { get => this; }


            /// <summary>
            /// Builds one &lt;LOG&gt; record as a single string. A prefix set on this object takes
            /// priority over the prefix argument, and text is appended XML-escaped.
            /// </summary>
            public void AddLog(String prefix, String value, Exception exception, Object Detail) {
                // An entry without an exception also passes while information is on, as the
                // information overloads come through here once they have checked IsInformation.
                if ((m_Logger?.m_IsEnable ?? false) && ((m_Logger?.m_IsError ?? false) || (exception == null && (m_Logger?.m_IsInformation ?? false)))) {
                    // The entry is built whole before it is enqueued, so entries from different
                    // threads never interleave in the file; entries are written back to back with
                    // no separator or root element.
                    var builder = new StringBuilder();
                    var pref = prefix;
                    if (!String.IsNullOrEmpty(m_Prefix)) {
                        pref = m_Prefix;
                    }
                    builder.Append("<LOG>");
                    if (!String.IsNullOrEmpty(pref)) {
                        // The element is named PERFIX; readers of these files must match that
                        // name.
                        builder.Append("<PERFIX>");
                        builder.Append(SecurityElement.Escape(pref));
                        builder.Append("</PERFIX>");
                    }
                    builder.Append("<DATETIME>");
                    // Entry times use HH, the 24-hour clock.
                    builder.Append(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                    builder.Append("</DATETIME>");
                    builder.Append("<MESSAGE>");
                    // SecurityElement.Escape replaces <, >, &, quote and apostrophe with entities;
                    // a null message gives null, nothing is appended and the MESSAGE element is
                    // empty.
                    builder.Append(SecurityElement.Escape(value));
                    builder.Append("</MESSAGE>");
                    if (exception != null) {
                        builder.Append("<EXCEPTION>");
                        builder.Append("<TYPE>");
                        builder.Append(SecurityElement.Escape(exception.GetType().FullName));
                        builder.Append("</TYPE>");
                        builder.Append("<MESSAGE>");
                        builder.Append(SecurityElement.Escape(exception.Message));
                        builder.Append("</MESSAGE>");
                        builder.Append("<STACKTRACE>");
                        builder.Append(SecurityElement.Escape(exception.StackTrace));
                        builder.Append("</STACKTRACE>");
                        // Inner exceptions get type and message only, no stack trace.
                        var item = exception.InnerException;
                        Int32 i = 0;
                        // Every inner exception is written, each nested inside the one before it.
                        while (item != null) {
                            builder.Append("<INNEREXCEPTION>");
                            builder.Append("<TYPE>");
                            builder.Append(SecurityElement.Escape(item.GetType().FullName));
                            builder.Append("</TYPE>");
                            builder.Append("<MESSAGE>");
                            builder.Append(SecurityElement.Escape(item.Message));
                            builder.Append("</MESSAGE>");
                            ++i;
                            item = item.InnerException;
                        }
                        // i equals the nesting depth, so an exception with two inner exceptions
                        // closes with two </INNEREXCEPTION> tags.
                        while (i > 0) {
                            builder.Append("</INNEREXCEPTION>");
                            --i;
                        }
                        builder.Append("</EXCEPTION>");
                    }

                    // Detail is written only while detail logging is on, so the same call gives a
                    // shorter entry when it is off.
                    if ((m_Logger?.m_IsDetail ?? false) && !(Detail == null)) {
                        builder.Append("<DETAIL>");
                        Type t = Detail.GetType();
                        // Value types, strings and enums become their escaped ToString text; any
                        // other object is expanded by WriteDetail.
                        if (t.IsValueType || t == typeof(String) || t.IsEnum) {
                            builder.Append(SecurityElement.Escape(Detail.ToString()));
                        }
                        else {
                            this.WriteDetail(builder, t, Detail);
                        }
                        builder.Append("</DETAIL>");
                    }

                    builder.Append("</LOG>");

                    m_Logger?.m_Queue.Enqueue(builder.ToString());
                }
            }
            /// <summary>
            /// Recursively writes an object as XML: enumerables as ARRAY with one ITEM per element,
            /// other classes as an element per public instance property; a null value writes
            /// nothing, leaving the enclosing element empty.
            /// </summary>
            private void WriteDetail(StringBuilder builder, Type dt, Object value) {
                if (value == null) return;
                // Matched by interface name, so any type implementing non-generic IEnumerable,
                // such as lists and arrays, takes this branch before the class branch.
                if (dt.GetInterface("IEnumerable") != null) {
                    IEnumerable items = value as IEnumerable;
                    builder.Append("<ARRAY>");
                    foreach (Object item in items) {
                        builder.Append("<ITEM>");
                        // A null element is written as an empty item.
                        Type t = item?.GetType();
                        if (t == null || t.IsValueType || t == typeof(String) || t.IsEnum) {
                            builder.Append(SecurityElement.Escape(Convert.ToString(item)));
                        }
                        else {
                            this.WriteDetail(builder, t, item);
                        }
                        builder.Append("</ITEM>");
                    }
                    builder.Append("</ARRAY>");
                }
                else if (dt.IsClass) {
                    // A class C with an int property A set to 1 and a string property B set to "x"
                    // gives <C><A>1</A><B>x</B></C>.
                    builder.Append($"<{dt.Name}>");
                    var properties = dt.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                    foreach (var item in properties) {
                        builder.Append($"<{item.Name}>");
                        if (item.PropertyType.IsValueType || item.PropertyType == typeof(String) || item.PropertyType.IsEnum) {
                            builder.Append(SecurityElement.Escape(Convert.ToString(item.GetValue(value))));
                        }
                        else {
                            // Recurses with the property's declared type rather than the runtime
                            // type of its value.
                            this.WriteDetail(builder, item.PropertyType, item.GetValue(value));
                        }
                        builder.Append($"</{item.Name}>");
                    }
                    builder.Append($"</{dt.Name}>");
                }
            }

            /// <summary>
            /// Error overloads need IsEnable and IsError, then pass a null prefix so only the
            /// object's own prefix can appear.
            /// </summary>
            public void AddLog(String value, Exception exception) {
                if ((m_Logger?.m_IsEnable ?? false) && (m_Logger?.m_IsError ?? false)) this.AddLog(null, value, exception, null);
            }
            public void AddLog(String value, Exception exception, Object Detail) {
                if ((m_Logger?.m_IsEnable ?? false) && (m_Logger?.m_IsError ?? false)) this.AddLog(null, value, exception, Detail);
            }
            /// <summary>
            /// The only overload that passes a prefix argument; on a named Prefix it is still
            /// replaced by m_Prefix.
            /// </summary>
            public void AddLog(String Prefix, String value, Object Detail) {
                if ((m_Logger?.m_IsEnable ?? false) && (m_Logger?.m_IsInformation ?? false)) this.AddLog(Prefix, value, null, Detail);
            }
            /// <summary>
            /// Information overloads need IsEnable and IsInformation before the main AddLog checks
            /// again.
            /// </summary>
            public void AddLog(String value) {
                if ((m_Logger?.m_IsEnable ?? false) && (m_Logger?.m_IsInformation ?? false)) this.AddLog(null, value, null, null);
            }
            public void AddLog(String value, Object Detail) {
                if ((m_Logger?.m_IsEnable ?? false) && (m_Logger?.m_IsInformation ?? false)) this.AddLog(null, value, null, Detail);
            }
        }
    }
}
