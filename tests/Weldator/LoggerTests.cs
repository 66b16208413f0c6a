/*
 * Writes entries through Logger into a fresh folder under the application's base directory,
 * disposes the logger, then reads the entries back with LoggerReader to check their order, their
 * fields and each Search filter. One helper writes three fixed entries: two with the prefix "door"
 * (one carrying a detail object, one an exception) and one plain message. Another helper passes
 * every filter to Search and materialises the result.
 */
using Weldator.Core;
using Xunit;

namespace Tests.Weldator;

public class LoggerTests
{
    public class DetailSample
    {
        public string Code { get; set; }
        public int Count { get; set; }
    }

    private static string WriteEntries()
    {
        // A unique folder on each call keeps tests from reading one another's files.
        string folder = "logs-" + Guid.NewGuid().ToString("N");
        Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, folder));
        // Entries are read only after this using block ends, because the tests expect the dispose
        // to have written them.
        using (var logger = new Logger("app", folder, information: true, detail: true))
        {
            logger.Info.AddLog("door", "opened", new DetailSample { Code = "A1", Count = 3 });
            logger.Error.AddLog("door", "failed", new InvalidOperationException("boom"), null);
            logger.Info.AddLog("plain message");
        }
        return folder;
    }

    private static List<LogItem> Search(string folder, bool isPrefix = false, string prefix = null, DateTime? from = null, DateTime? to = null,
        string message = null, bool? isException = null, string exceptionName = null, bool? isDetail = null, string detailName = null)
    {
        // Null and false arguments are passed through unchanged, and Search(folder) returning all
        // entries shows that these defaults leave each filter off.
        return new LoggerReader("app", folder).Search(isPrefix, prefix, from, to, message, isException, exceptionName, isDetail, detailName).ToList();
    }

    [Fact]
    public void Entries_logged_before_dispose_are_written_and_read_back()
    {
        string folder = WriteEntries();
        var all = Search(folder);
        Assert.Equal(new[] { "opened", "failed", "plain message" }, all.Select(n => n.Message));
        Assert.Equal("door", all[0].Prefix);
        Assert.Equal("DetailSample", all[0].Detail.Name);
        Assert.Equal("System.InvalidOperationException", all[1].Exception.TypeName);
        Assert.Equal("boom", all[1].Exception.Message);
    }

    [Fact]
    public void Search_filters_by_prefix_dates_message_exception_and_detail()
    {
        string folder = WriteEntries();
        DateTime now = DateTime.Now;
        // A window of five minutes either side of now covers entries written moments earlier, and
        // moving either bound past them yields nothing.
        Assert.Equal(3, Search(folder, from: now.AddMinutes(-5), to: now.AddMinutes(5)).Count);
        Assert.Empty(Search(folder, from: now.AddMinutes(5)));
        Assert.Empty(Search(folder, to: now.AddMinutes(-5)));
        Assert.Equal(2, Search(folder, isPrefix: true, prefix: "door").Count);
        // With isPrefix set and a null prefix, only the entry logged without a prefix matches.
        Assert.Equal("plain message", Assert.Single(Search(folder, isPrefix: true, prefix: null)).Message);
        Assert.Equal("plain message", Assert.Single(Search(folder, message: "plain")).Message);
        // "InvalidOperation" matches the stored name System.InvalidOperationException, so this
        // filter accepts part of a name.
        Assert.Equal("failed", Assert.Single(Search(folder, isException: true, exceptionName: "InvalidOperation")).Message);
        Assert.Empty(Search(folder, isException: true, exceptionName: "ArgumentException"));
        Assert.Equal(2, Search(folder, isException: false).Count);
        Assert.Equal("opened", Assert.Single(Search(folder, isDetail: true, detailName: "DetailSample")).Message);
        Assert.Empty(Search(folder, isDetail: true, detailName: "Other"));
        Assert.Equal(2, Search(folder, isDetail: false).Count);
    }

    [Fact]
    public void Information_is_written_with_errors_off_and_long_nested_marked_up_or_null_content_reads_back()
    {
        string folder = "logs-" + Guid.NewGuid().ToString("N");
        Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, folder));
        // Three UTF-8 bytes a character, so some of the reader's 64 KB chunks end inside one.
        string longText = new string('€', 150_000);
        var inner = new ArgumentException("middle", new FormatException("root"));
        using (var logger = new Logger("app", folder, information: true, error: false, detail: true))
        {
            // The angle bracket and ampersand must survive storage, because the read-back compares
            // messages verbatim.
            logger.Info.AddLog("a < b & c");
            logger.Info.AddLog(longText);
            logger.Info.AddLog("list", new List<string> { "a", null });
        }
        // An empty file under a name without an index, which the logger's pattern accepts.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, folder, "LOG---app---2026_01_01_10_00_00.xml"), "");
        // A second logger, given only a name and folder, writes to the same folder. Its error
        // entry must read back after the first session's entries, and the empty file must not stop
        // the read.
        using (var logger = new Logger("app", folder))
        {
            logger.Error.AddLog("failed", new InvalidOperationException("outer <x>", inner));
        }
        var all = Search(folder);
        Assert.Equal(new[] { "a < b & c", longText, "list", "failed" }, all.Select(n => n.Message));
        // A list detail reads back with the value "Array" and one item per element, with the null
        // element staying null.
        Assert.Equal("Array", all[2].Detail.Value);
        Assert.Equal(new[] { "a", null }, all[2].Detail.Items.Select(n => n.Value));
        var exception = all[3].Exception;
        Assert.Equal("outer <x>", exception.Message);
        // Both levels of inner exceptions are kept, down to the root's full type name.
        Assert.Equal(("middle", "root"), (exception.InnerException.Message, exception.InnerException.InnerException.Message));
        Assert.Equal(typeof(FormatException).FullName, exception.InnerException.InnerException.TypeName);
    }
}
