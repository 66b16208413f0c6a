/*
 * Streams records out of XML-like log files and returns those that pass a set of filters. The
 * constructors settle a directory and list the matching file names once. Search then opens each
 * listed file in turn, decodes it in 64 KB chunks and runs a hand-written character scanner that
 * tracks the open elements through LogState flags. Each closed LOG record is tested against the
 * filters and handed out lazily through yield return, so files are read only as the caller
 * enumerates. Most tags met where the flags don't allow them raise FileLogIsCorruptException,
 * which ends the enumeration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace Weldator.Core
{
    /// <summary>
    /// Holds the directory and the list of log file names that Search reads. The list is fixed when
    /// the object is built, so files added afterwards are not seen until a new reader is made.
    /// </summary>
    public class LoggerReader
    {
        /// <summary>
        /// Folder the files are read from. Search joins it to each file name by plain string
        /// concatenation, so it has to end in a separator. The two-argument constructor appends '/'
        /// when one is missing.
        /// </summary>
        private String m_Directory;

        /// <summary>
        /// Middle part of the search pattern "LOG---" + m_FileName + "*.xml". With "LOG", the files
        /// found are those whose names start with "LOG---LOG".
        /// </summary>
        private String m_FileName;

        /// <summary>
        /// Bare file names matched at construction. Search visits them in the order
        /// Directory.GetFiles returned them.
        /// </summary>
        private List<string> m_Files;

        /// <summary>
        /// Shared first step of both public constructors. It starts from the application's base
        /// directory, which the two-argument constructor may replace. It does not fill m_Files, so
        /// each public constructor lists the files itself once m_Directory is final.
        /// </summary>
        private LoggerReader(string fileName)
        {
            
            m_Directory = AppDomain.CurrentDomain.BaseDirectory;
            m_FileName = fileName;
        }

        /// <summary>
        /// Reads files named "LOG---LOG*.xml" from the application's base directory.
        /// </summary>
        public LoggerReader()
            : this("LOG")
        {
            // Only file names are kept. The path is rebuilt from m_Directory when each file is
            // opened.
            m_Files = Directory.GetFiles(m_Directory, "LOG---" + m_FileName + "*.xml")
                .Select(n => Path.GetFileName(n)).ToList();
        }

        /// <summary>
        /// Reads files named "LOG---" + fileName + "*.xml" from the given folder. A null or empty
        /// directory keeps the base directory.
        /// </summary>
        public LoggerReader(string fileName, string directory)
            : this(fileName)
        {
            if (!string.IsNullOrEmpty(directory))
            {
                // A '/' is appended when the trimmed text ends in neither kind of slash, e.g. "
                // logs " becomes "logs/".
                if (directory.Trim().Last() != '/' && directory.Trim().Last() != '\\')
                {
                    directory = directory.Trim() + @"/";
                }
                // A leading slash is dropped, e.g. "/data/logs" becomes "data/logs/", which is
                // then appended to the base directory below.
                if (directory.Trim().First() == '/' || directory.Trim().First() == '\\')
                {
                    directory = directory.Trim().Remove(0, 1);
                }
                // A colon anywhere, as in "C:\logs/", makes the text be used as a full path. Any
                // other text is taken relative to the base directory.
                if (directory.IndexOf(":") >= 0)
                {
                    m_Directory = directory;
                }
                else
                {
                    m_Directory = AppDomain.CurrentDomain.BaseDirectory + directory;
                }
            }

            // Listing happens after m_Directory is settled, so the pattern applies to the chosen
            // folder. Directory.GetFiles throws if that folder does not exist.
            m_Files = Directory.GetFiles(m_Directory, "LOG---" + m_FileName + "*.xml")
                .Select(n => Path.GetFileName(n)).ToList();
        }

        /// <summary>
        /// Lazily yields each LogItem, from all listed files, that passes every filter given. from
        /// and to bound DateTime inclusively, and IsPrefix turns on an exact Prefix match. A
        /// non-empty Message must occur in the item's message. IsException and IsDetail, when not
        /// null, require the item to have (true) or lack (false) an exception or a detail, narrowed
        /// by ExceptionName as a substring of the type name or DetailObjectName as an exact name.
        /// Nothing is opened until enumeration starts, and a corrupt file throws only after earlier
        /// matches were returned.
        /// </summary>
        public IEnumerable<LogItem> Search(bool IsPrefix,string Prefix ,DateTime? from,DateTime? to,string Message, bool? IsException,string ExceptionName,bool? IsDetail,string DetailObjectName)
        {
            // One read chunk of 64 KB. chars is sized with GetMaxCharCount, so a full chunk always
            // decodes into it without overflow.
            byte[] buffer = new byte[1024 * 64];
            char[] chars = new char[System.Text.Encoding.UTF8.GetMaxCharCount(buffer.Length)];
            // readByte first holds the byte count of each read. Later it is reused as the scan
            // bound.
            int readByte = buffer.Length;
            // Decoded text still kept. Index is the scan position within it.
            String logs = string.Empty;
            // Tag names and field values are collected into buffers that double when full.
            char[] TAG = new char[50];
            char[] Value = new char[2500];
            int IndexTAG = 0;
            int IndexValue = 0;
            int Index = 0;
            // Offset in logs just past the last closed LOG, where the next cut starts. At 0 the
            // whole text is kept.
            int LastIndexLog = 0;
            // Set by '<'. IsEndTag is set by a '/' inside the brackets. Both are cleared once the
            // tag's '>' is handled.
            bool IsTag = false;
            bool IsEndTag = false;
            // Bit set of the elements currently open. Each tag handler checks it before changing
            // it, to tell a well-formed record from a corrupt one.
            LogState state = LogState.NONE;
            // Record being filled. It is made at each opening LOG and yielded from the closing
            // one.
            LogItem logItem = null;
            // Outermost exception of the current record. Inner exceptions hang off its
            // InnerException chain.
            LogItemExceptionData exceptionData = null;
            // Detail tree of the current record, addressed by DetailDepth through its indexer. It
            // is replaced after every closed LOG.
            LOGDetail detail = new LOGDetail();
            // Nesting level of detail fields. Opening a field raises it and closing the field
            // lowers it.
            int DetailDepth = 0;
            // How many INNEREXCEPTION tags are open; they nest, one per inner exception.
            int InnerDepth = 0;
            // Whether the open ITEM holds an object rather than text or nothing.
            bool IsItemObject = false;
            // The scan state declared above is not reset between files, so text and open elements
            // carry over from one file into the next.
            foreach (String File in m_Files)
            {
                // The path is m_Directory and the file name joined as strings. The using block
                // closes the file also when the caller stops enumerating early.
                using (FileStream Reader = new FileStream(this.m_Directory + File, FileMode.Open, FileAccess.Read))
                {
                    // A new decoder per file, so bytes left at the end of one file never join the
                    // next file's first bytes.
                    System.Text.Decoder decoder = System.Text.Encoding.UTF8.GetDecoder();
                    do
                    {
                        // Asks for a full buffer, or less for the last chunk: 150,000 bytes are
                        // read as 65,536, 65,536 and 18,928.
                        readByte = buffer.Length;
                        if (Reader.Position + readByte > Reader.Length)
                        {
                            readByte = (int)(Reader.Length - Reader.Position);
                        }
                        // Read may return fewer bytes than asked. The loop condition rechecks
                        // Position, so the rest is read on a later pass.
                        readByte = Reader.Read(buffer, 0, readByte);
                        // The file's decoder keeps the first bytes of a multi-byte UTF-8 character
                        // split across two chunks until the rest arrive with the next chunk.
                        logs += new string(chars, 0, decoder.GetChars(buffer, 0, readByte, chars, 0));
                        // From here on readByte is the length of logs and bounds the scan.
                        readByte = logs.Length;
                        // Scanning resumes at Index, which points past text already scanned in an
                        // earlier chunk.
                        while (Index < readByte)
                        {
                            // Capacity is checked before any write below. Each character adds at
                            // most one, so a buffer grows just as it fills, e.g. TAG goes from 50
                            // to 100 when its 51st character arrives.
                            if (IndexTAG == TAG.Length) Array.Resize(ref TAG, TAG.Length * 2);
                            if (IndexValue == Value.Length) Array.Resize(ref Value, Value.Length * 2);
                            // One rule routes every character: '<' starts a tag, '>' ends it, and
                            // '/' inside a tag marks it closing. Everything else goes to the tag
                            // name or to the text between tags.
                            switch (logs[Index])
                            {
                                // Only a flag is set here. The tag name is gathered from the
                                // characters that follow.
                                case '<':
                                    IsTag = true;
                                    break;
                                // Value holds all text since the previous tag, so at a closing tag
                                // it is the element's content.
                                case '>':
                                    // The name gathered since '<'. It never holds the '/', which
                                    // only sets IsEndTag, so "</LOG>" gives "LOG".
                                    string ReadTAG = new string(TAG, 0, IndexTAG);
                                    // Entities such as &amp; are turned back into characters.
                                    String readValue = System.Net.WebUtility.HtmlDecode(new string(Value, 0, IndexValue));
                                    // A '>' outside a tag is plain text and is kept in Value.
                                    if (IsTag)
                                    {
                                        // Tag names match exactly, with no trimming. Spaces or
                                        // attributes inside the brackets become part of the name
                                        // and send the tag to the default branch.
                                        switch (ReadTAG)
                                        {
                                            case nameof(LOGTAG.LOG):
                                                if (IsEndTag)
                                                {
                                                    // A record may close only when no element other than
                                                    // LOG is still open.
                                                    if (state.HasFlag(LogState.LOG) && (state & ~LogState.LOG) == LogState.NONE)
                                                    {
                                                        // Marks the position just past this closing '>' as
                                                        // the start of the unread remainder. The cut after
                                                        // each chunk keeps the text from there on.
                                                        LastIndexLog = Index + 1;
                                                        // A fresh LOGDetail is made so the next record does
                                                        // not write into the one already attached to this
                                                        // item.
                                                        detail=new LOGDetail();
                                                        DetailDepth = 0;
                                                        // Each filter below can clear ret. The item is
                                                        // yielded only when none did.
                                                        bool ret = true;
                                                        // from and to are inclusive. With from 10:00 and to
                                                        // 11:00, items at 10:00 and at 11:00 pass, and one
                                                        // at 11:01 does not.
                                                        if(from != null)
                                                        {
                                                            if(from > logItem.DateTime)
                                                            {

                                                                ret = false;
                                                            }
                                                        }
                                                        if (to != null)
                                                        {
                                                            if (to < logItem.DateTime)
                                                            {

                                                                ret = false;
                                                            }
                                                        }
                                                        // Exact, case-sensitive comparison. With IsPrefix
                                                        // true and Prefix null, only items whose Prefix is
                                                        // null pass.
                                                        if (IsPrefix)
                                                        {
                                                            if(Prefix != logItem.Prefix)
                                                            {
                                                                ret = false;
                                                            }
                                                        }
                                                        // string.Contains is an ordinal, case-sensitive
                                                        // substring test: "disk" matches "disk full" but not
                                                        // "Disk full".
                                                        if (!string.IsNullOrEmpty(Message))
                                                        {
                                                            if (!logItem.Message.Contains(Message))
                                                            {
                                                                ret = false;
                                                            }
                                                        }
                                                        // When null, this filter is skipped. True needs an
                                                        // exception and, if ExceptionName is set, a type
                                                        // name containing it. False needs no exception.
                                                        if(IsException != null)
                                                        {
                                                            if(IsException == true)
                                                            {
                                                                if(logItem.Exception == null)
                                                                {
                                                                    ret = false;
                                                                }
                                                                // The name test runs only when an exception exists.
                                                                // An exception without a TypeName fails it.
                                                                if (!string.IsNullOrEmpty(ExceptionName) && logItem.Exception != null)
                                                                {
                                                                    if (logItem.Exception.TypeName == null || !logItem.Exception.TypeName.Contains(ExceptionName))
                                                                    {
                                                                        ret = false;
                                                                    }
                                                                }
                                                            }
                                                            else {
                                                                if(logItem.Exception != null)
                                                                {
                                                                    ret = false;
                                                                }
                                                            }
                                                        }
                                                        // Details follow the same three-way rule, except
                                                        // that DetailObjectName must equal the detail's Name
                                                        // exactly.
                                                        if (IsDetail != null)
                                                        {
                                                            if (IsDetail == true)
                                                            {
                                                                if (logItem.Detail == null)
                                                                {
                                                                    ret = false;
                                                                }
                                                                if (!string.IsNullOrEmpty(DetailObjectName) && logItem.Detail != null)
                                                                {
                                                                    if (logItem.Detail.Name != DetailObjectName)
                                                                    {
                                                                        ret = false;
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (logItem.Detail != null)
                                                                {
                                                                    ret = false;
                                                                }
                                                            }
                                                        }
                                                        // Execution pauses here until the caller asks for
                                                        // the next item. The scan then resumes at the
                                                        // following character with all state intact.
                                                        if(ret)
                                                            yield return logItem;
                                                    }
                                                    else
                                                    {
                                                        // A closing LOG while any other element is open
                                                        // counts as corrupt.
                                                        throw new FileLogIsCorruptException("file File Log Is Corrupt");
                                                    }
                                                }
                                                else
                                                {
                                                    // An opening LOG starts a new item, which later
                                                    // field tags fill in.
                                                    state |= LogState.LOG;
                                                    logItem = new LogItem();
                                                }
                                                break;
                                            // PERFIX may open only inside a record, and may close
                                            // only when nothing besides LOG is open. An empty
                                            // element leaves Prefix unset.
                                            case nameof(LOGTAG.PERFIX):

                                                if (IsEndTag)
                                                {
                                                    if (state.HasFlag(LogState.LOG | LogState.PERFIX) && (state & ~(LogState.LOG | LogState.PERFIX)) == LogState.NONE)
                                                    {
                                                        state = state & ~LogState.PERFIX;
                                                        if (IndexValue != 0)
                                                        {
                                                            logItem.Prefix = readValue;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        throw new FileLogIsCorruptException("file File Log Is Corrupt");
                                                    }
                                                }
                                                else
                                                {
                                                    if (state.HasFlag(LogState.LOG))
                                                    {
                                                        state |= LogState.PERFIX;
                                                    }
                                                    else
                                                    {
                                                        throw new FileLogIsCorruptException("file File Log Is Corrupt");
                                                    }
                                                }
                                                break;
                                            // MESSAGE has two roles. Inside EXCEPTION it carries
                                            // the exception text (EMESSAGE flag); elsewhere it is
                                            // the record's own message (MESSAGE flag).
                                            case nameof(LOGTAG.MESSAGE):

                                                if (IsEndTag)
                                                {
                                                    // The exception role is tried first and allows
                                                    // INNEREXCEPTION to be open as well.
                                                    if (state.HasFlag(LogState.LOG | LogState.EXCEPTION | LogState.EMESSAGE) && (state & ~(LogState.LOG | LogState.EXCEPTION | LogState.EMESSAGE | LogState.INNEREXCEPTION)) == LogState.NONE)
                                                    {
                                                        state = state & ~LogState.EMESSAGE;
                                                        if (IndexValue != 0)
                                                        {
                                                            // The text goes to the last link of the chain, the
                                                            // innermost exception opened so far.
                                                            var last = exceptionData;
                                                            while (last.InnerException != null)
                                                            {
                                                                last = last.InnerException;
                                                            }
                                                            last.Message = readValue;
                                                        }

                                                    }
                                                    else if (state.HasFlag(LogState.LOG | LogState.MESSAGE))
                                                    {
                                                        state = state & ~LogState.MESSAGE;
                                                        if (IndexValue != 0)
                                                        {
                                                            logItem.Message = readValue;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        throw new FileLogIsCorruptException("file File Log Is Corrupt");
                                                    }
                                                }
                                                else
                                                {
                                                    // The role is chosen at opening, by whether an
                                                    // EXCEPTION is open.
                                                    if (state.HasFlag(LogState.LOG | LogState.EXCEPTION))
                                                    {
                                                        state |= LogState.EMESSAGE;
                                                    }
                                                    else if (state.HasFlag(LogState.LOG))
                                                    {
                                                        state |= LogState.MESSAGE;
                                                    }
                                                    else
                                                    {
                                                        throw new FileLogIsCorruptException("file File Log Is Corrupt");
                                                    }

                                                }
                                                break;
                                            // DATETIME may open only inside a record.
                                            case nameof(LOGTAG.DATETIME):

                                                if (IsEndTag)
                                                {

                                                    if (state.HasFlag(LogState.LOG | LogState.DATETIME))
                                                    {
                                                        state = state & ~LogState.DATETIME;
                                                        if (IndexValue != 0)
                                                        {
                                                            // DateTime.Parse uses the current culture, so stored
                                                            // dates must be in a form that culture reads. An
                                                            // unreadable date throws FormatException rather than
                                                            // FileLogIsCorruptException.
                                                            logItem.DateTime = DateTime.Parse(readValue);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        throw new FileLogIsCorruptException("file File Log Is Corrupt");
                                                    }
                                                }
                                                else
                                                {
                                                    if (state.HasFlag(LogState.LOG))
                                                    {
                                                        state |= LogState.DATETIME;
                                                    }
                                                    else
                                                    {
                                                        throw new FileLogIsCorruptException("file File Log Is Corrupt");
                                                    }
                                                }
                                                break;
                                            // EXCEPTION starts a fresh chain head. The whole chain
                                            // is attached to the item when it closes.
                                            case nameof(LOGTAG.EXCEPTION):
                                                if (IsEndTag)
                                                {
                                                    // Every inner exception and exception field must be
                                                    // closed before EXCEPTION closes.
                                                    if (state.HasFlag(LogState.LOG | LogState.EXCEPTION) && (state & ~(LogState.LOG | LogState.EXCEPTION)) == LogState.NONE)
                                                    {
                                                        state = state & ~LogState.EXCEPTION;
                                                        logItem.Exception = exceptionData;
                                                    }
                                                    else
                                                    {
                                                        throw new FileLogIsCorruptException("file File Log Is Corrupt");
                                                    }
                                                }
                                                else
                                                {
                                                    if (state.HasFlag(LogState.LOG))
                                                    {
                                                        state |= LogState.EXCEPTION;
                                                        exceptionData = new LogItemExceptionData();
                                                    }
                                                    else
                                                    {
                                                        throw new FileLogIsCorruptException("file File Log Is Corrupt");
                                                    }
                                                }
                                                break;
                                            // INNEREXCEPTION elements nest. The flag clears only
                                            // when the count of open ones is back to 0: two nested
                                            // ones take InnerDepth to 1, 2, then 1, 0.
                                            case nameof(LOGTAG.INNEREXCEPTION):
                                                if (IsEndTag)
                                                {
                                                    if (state.HasFlag(LogState.LOG | LogState.EXCEPTION | LogState.INNEREXCEPTION))
                                                    {
                                                        if (--InnerDepth == 0) state = state & ~LogState.INNEREXCEPTION;
                                                    }
                                                    else
                                                    {
                                                        throw new FileLogIsCorruptException("file File Log Is Corrupt");
                                                    }
                                                }
                                                else
                                                {
                                                    if (state.HasFlag(LogState.LOG | LogState.EXCEPTION))
                                                    {
                                                        state |= LogState.INNEREXCEPTION;
                                                        InnerDepth++;
                                                        // Each opening appends one link at the end of the
                                                        // chain. TYPE and MESSAGE always write to the last
                                                        // link, so an exception's own TYPE and MESSAGE must
                                                        // come before its INNEREXCEPTION; ones after it land
                                                        // on the inner exception.
                                                        var last = exceptionData;
                                                        while (last.InnerException != null)
                                                        {
                                                            last = last.InnerException;
                                                        }
                                                        last.InnerException = new LogItemExceptionData();
                                                    }
                                                    else
                                                    {
                                                        throw new FileLogIsCorruptException("file File Log Is Corrupt");
                                                    }
                                                }
                                                break;
                                            // TYPE is valid inside EXCEPTION and inside any inner
                                            // exception.
                                            case nameof(LOGTAG.TYPE):
                                                if (IsEndTag)
                                                {
                                                    if (state.HasFlag(LogState.LOG | LogState.EXCEPTION | LogState.ETYPE) && (state & ~(LogState.LOG | LogState.EXCEPTION | LogState.ETYPE | LogState.INNEREXCEPTION)) == LogState.NONE)
                                                    {
                                                        state = state & ~LogState.ETYPE;
                                                        if (IndexValue != 0)
                                                        {
                                                            var last = exceptionData;
                                                            while (last.InnerException != null)
                                                            {
                                                                last = last.InnerException;
                                                            }
                                                            last.TypeName = readValue;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        throw new FileLogIsCorruptException("file File Log Is Corrupt");
                                                    }
                                                }
                                                else
                                                {
                                                    // An opening TYPE elsewhere is ignored without
                                                    // error. Its closing tag then fails the check above
                                                    // and throws.
                                                    if (state.HasFlag(LogState.LOG | LogState.EXCEPTION) && (state & ~(LogState.LOG | LogState.EXCEPTION | LogState.INNEREXCEPTION)) == LogState.NONE)
                                                    {
                                                        state |= LogState.ETYPE;
                                                    }
                                                }
                                                break;
                                            // STACKTRACE is accepted only directly inside
                                            // EXCEPTION, with no INNEREXCEPTION open, and it is
                                            // stored on the outermost exception. Inside an inner
                                            // exception the opening is ignored and the closing
                                            // throws.
                                            case nameof(LOGTAG.STACKTRACE):

                                                if (IsEndTag)
                                                {
                                                    if (state.HasFlag(LogState.LOG | LogState.EXCEPTION | LogState.ESTACKTRACE) && (state & ~(LogState.LOG | LogState.EXCEPTION | LogState.ESTACKTRACE)) == LogState.NONE)
                                                    {
                                                        state = state & ~LogState.ESTACKTRACE;
                                                        if (IndexValue != 0)
                                                        {
                                                            exceptionData.StackTrace = readValue;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        throw new FileLogIsCorruptException("file File Log Is Corrupt");
                                                    }
                                                }
                                                else
                                                {

                                                    if (state.HasFlag(LogState.LOG | LogState.EXCEPTION) && (state & ~(LogState.LOG | LogState.EXCEPTION)) == LogState.NONE)
                                                    {
                                                        state |= LogState.ESTACKTRACE;
                                                    }
                                                }
                                                break;
                                            // DETAIL wraps a tree of fields, arrays and items.
                                            // When it closes, the tree built in detail is attached
                                            // to the item.
                                            case nameof(LOGTAG.DETAIL):
                                                if (IsEndTag)
                                                {
                                                    if (state.HasFlag(LogState.LOG | LogState.DETAIL) && (state & ~(LogState.LOG | LogState.DETAIL)) == LogState.NONE)
                                                    {
                                                        state = state & ~LogState.DETAIL;
                                                        // Text just before the closing DETAIL tag is stored
                                                        // at the current depth.
                                                        if (IndexValue != 0)
                                                        {
                                                            detail[DetailDepth].Value = readValue;
                                                        }
                                                        logItem.Detail = detail; 
                                                    }
                                                    else
                                                    {
                                                        throw new FileLogIsCorruptException("file File Log Is Corrupt");
                                                    }

                                                }
                                                else
                                                {
                                                    if (state.HasFlag(LogState.LOG))
                                                    {
                                                        state |= LogState.DETAIL;
                                                    }
                                                    else
                                                    {
                                                        throw new FileLogIsCorruptException("file File Log Is Corrupt");
                                                    }
                                                }
                                                break;
                                            // ARRAY needs exactly LOG and DETAIL open, so it may
                                            // sit inside a field but never inside another ARRAY or
                                            // an ITEM.
                                            case nameof(LOGTAG.ARRAY):
                                                if (IsEndTag)
                                                {
                                                    if (state.HasFlag(LogState.LOG | LogState.DETAIL | LogState.ARRAY) && (state & ~(LogState.LOG | LogState.DETAIL | LogState.ARRAY)) == LogState.NONE)
                                                    {
                                                        // Undoes the step to depth 1 taken when the array
                                                        // opened at depth 0.
                                                        if (DetailDepth == 1)
                                                        {
                                                            DetailDepth--;
                                                        }
                                                        state = state & ~LogState.ARRAY;
                                                        // The entry one level above DetailDepth gets the
                                                        // value "Array".
                                                        LOGDetail parent = detail[DetailDepth - 1];
                                                        parent.Value = "Array";
                                                    }
                                                    else
                                                    {
                                                        throw new FileLogIsCorruptException("file File Log Is Corrupt");
                                                    }
                                                }
                                                else
                                                {
                                                    if (state.HasFlag(LogState.LOG | LogState.DETAIL) && (state & ~(LogState.LOG | LogState.DETAIL)) == LogState.NONE)
                                                    {
                                                        state |= LogState.ARRAY;
                                                        // An array opened at depth 0 first moves to depth 1,
                                                        // so its items are stored below the root entry.
                                                        if (DetailDepth == 0)
                                                        {
                                                            DetailDepth++;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        throw new FileLogIsCorruptException("file File Log Is Corrupt");
                                                    }
                                                }
                                                break;
                                            // ITEM opens only directly inside an ARRAY. It clears
                                            // IsItemObject, which a field tag opened inside the
                                            // item sets again.
                                            case nameof(LOGTAG.ITEM):
                                                if (IsEndTag)
                                                {
                                                    if (state.HasFlag(LogState.LOG | LogState.DETAIL | LogState.ARRAY | LogState.ITEM) &&
                                                        (state & ~(LogState.LOG | LogState.DETAIL | LogState.ARRAY | LogState.ITEM)) == LogState.NONE)
                                                    {
                                                        state = state & ~LogState.ITEM;
                                                        // Text content gives an "Item" entry holding that
                                                        // text.
                                                        if (IndexValue != 0)
                                                        {
                                                            detail[DetailDepth] = new LOGDetail()
                                                            {
                                                                Name = "Item",
                                                                Value = readValue
                                                            };
                                                        }
                                                        else if (IsItemObject)
                                                        {
                                                            // For <ITEM><Point>…</Point></ITEM>, the entry made
                                                            // for Point at this depth becomes Name "Item", Value
                                                            // "Point", replacing any text Point had.
                                                            LOGDetail item = detail[DetailDepth];
                                                            item.Value = item.Name;
                                                            item.Name = "Item";
                                                        }
                                                        else
                                                        {
                                                            // An empty item, as written for a null element.
                                                            detail[DetailDepth] = new LOGDetail() { Name = "Item" };
                                                        }
                                                        
                                                    }
                                                    else
                                                    {
                                                        throw new FileLogIsCorruptException("file File Log Is Corrupt");
                                                    }
                                                }
                                                else
                                                {
                                                    if (state.HasFlag(LogState.LOG | LogState.DETAIL | LogState.ARRAY) && (state & ~(LogState.LOG | LogState.DETAIL | LogState.ARRAY)) == LogState.NONE)
                                                    {
                                                        state |= LogState.ITEM;
                                                        IsItemObject = false;
                                                    }
                                                    else
                                                    {
                                                        throw new FileLogIsCorruptException("file File Log Is Corrupt");
                                                    }
                                                }
                                                break;
                                            // Any other tag name is a detail field named by the
                                            // tag. It may open within ARRAY or ITEM and adds no
                                            // state flag, so fields can nest to any depth through
                                            // DetailDepth alone.
                                            default:
                                                if (IsEndTag)
                                                {
                                                    
                                                    if (state.HasFlag(LogState.LOG | LogState.DETAIL) && (state & ~(LogState.LOG | LogState.DETAIL | LogState.ARRAY | LogState.ITEM)) == LogState.NONE)
                                                    {
                                                        // Closing steps back to the field's own level and
                                                        // stores its text there. <DETAIL><Order>5</Order>
                                                        // sets Name "Order" at depth 0 on opening, then
                                                        // Value "5" at depth 0 on closing.
                                                        DetailDepth--;
                                                        if (IndexValue != 0)
                                                        {
                                                            detail[DetailDepth].Value = readValue;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        throw new FileLogIsCorruptException("file File Log Is Corrupt");
                                                    }
                                                }
                                                else
                                                {
                                                    if (state.HasFlag(LogState.LOG | LogState.DETAIL) && (state & ~(LogState.LOG | LogState.DETAIL | LogState.ARRAY | LogState.ITEM)) == LogState.NONE
                                                        )
                                                    {
                                                        // Below the root a new entry replaces whatever was
                                                        // at this depth. At depth 0 only the name of the
                                                        // existing root entry is set.
                                                        if (DetailDepth > 0)
                                                        {
                                                            detail[DetailDepth] = new LOGDetail()
                                                            {
                                                                Name = ReadTAG,
                                                            };
                                                        }
                                                        else
                                                        {
                                                            detail[DetailDepth].Name = ReadTAG;
                                                        }
                                                        // Each opening field tag pushes one level, which
                                                        // the matching closing tag removes again.
                                                        DetailDepth++;
                                                        // Tells an enclosing ITEM that it held an object
                                                        // rather than text.
                                                        IsItemObject = true;
                                                    }
                                                    else
                                                    {
                                                        throw new FileLogIsCorruptException("file File Log Is Corrupt");
                                                    }
                                                }

                                                break;

                                        }
                                        // Tag name, text and flags start empty for whatever
                                        // follows this tag.
                                        IndexTAG = 0;
                                        IndexValue = 0;
                                        IsTag = false;
                                        IsEndTag = false;
                                    }
                                    else
                                    {
                                        Value[IndexValue++] = logs[Index];
                                    }
                                    break;
                                // A '/' outside a tag is ordinary text, as in a path or a date.
                                case '/':
                                    if (IsTag)
                                    {
                                        // Any '/' inside the brackets counts, so a self-closing
                                        // tag such as <X/> is handled as a closing tag.
                                        IsEndTag = true;
                                    }
                                    else
                                    {
                                        Value[IndexValue++] = logs[Index];
                                    }
                                    break;
                                default:
                                    // Inside brackets, characters build the tag name. Outside them
                                    // they build the text, including line breaks and indentation
                                    // between tags.
                                    if (IsTag)
                                    {
                                        TAG[IndexTAG++] = logs[Index];
                                    }
                                    else
                                    {
                                        Value[IndexValue++] = logs[Index];
                                    }
                                    break;
                            }
                            Index++;
                        }
                        // Drops the text before the last closed record. The kept part has already
                        // been scanned, so Index is set to its length and scanning resumes at the
                        // first newly decoded character.
                        logs = logs.Substring(LastIndexLog);
                        // Back to 0, so if no record closes in the next chunk, the next cut keeps
                        // all of the text.
                        LastIndexLog = 0;
                        Index = logs.Length;

                    } while (Reader.Position < Reader.Length);
                }
            }
        }
    }

    /// <summary>
    /// Raised by Search when a tag appears where the open elements don't allow it. Thrown inside
    /// the iterator, it reaches the caller while the caller is enumerating.
    /// </summary>
    public class FileLogIsCorruptException :Exception
    {
        /// <summary>
        /// Passes the message on to Exception unchanged.
        /// </summary>
        public FileLogIsCorruptException(string message) : base(message)
        {
        }
    }
}
