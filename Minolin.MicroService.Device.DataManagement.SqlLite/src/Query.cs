namespace Minolin.MicroService.Device.DataManagement.SqlLite;

using Microsoft.Data.Sqlite;
using System.Text.RegularExpressions;

/// <summary>
/// class Query
/// </summary>
public class Query
{
    /// <summary>
    /// Regex Use Find Query Parameter
    /// </summary>
    static Regex ParameterRegex;

    /// <summary>
    /// Query Constructor use split and extract parameter
    /// </summary>
    /// <param name="query">If You Send Query Parameters In DECLARE..., They will be extracted from the body of the text and user may access them from Properties</param>
    public Query(string query)
    {
        // The regex is built once and shared by every Query. It matches "DECLARE @name type", an
        // optional "(length)" and an optional ";"; TABLE(...) types are matched whole.
        ParameterRegex ??= new Regex("[dD][eE][cC][lL][aA][rR][eE]\\s+"
            + "@(?<Parameter>\\w+)\\s+"
            + "(?<type>[tT][aA][bB][lL][eE]\\s*\\([\\[\\w\\]\\s*\\(\\),]+\\)|\\w+)\\s*(\\((?<length>[\\w]+|\\d+)\\))?;?");
        Parameters = new List<QueryParameter>();

        #region Each ignored section is set aside behind a placeholder
        List<Ignore> Ignores = new List<Ignore>();
        var StartIndex = 0;
        while (true)
        {
            // Sections are paired as open and close markers. For example, "a --IGNORE--x--IGNORE--
            // b" gives Start 2 and Length 23, and Value is "x" once the markers are removed.
            var Index = query.IndexOf(Ignore.IgnoreValue, StartIndex);
            if (Index < 0) break;
            else if ((StartIndex = query.IndexOf(Ignore.IgnoreValue, Index + Ignore.IgnoreValue.Length)) > 0)
            {
                StartIndex += Ignore.IgnoreValue.Length;
                Ignores.Add(new Ignore()
                {
                    Start = Index,
                    Length = StartIndex - Index,
                    Value = query.Substring(Index, StartIndex - Index)
                });
                continue;
            }
            else
            {
                // An unclosed marker ends the scan, and the text after it stays exposed to the
                // parameter regex.
                StartIndex += query.Length;
                break;
            }
        }
        // Placeholders are written from the last section backwards, each in place of its own
        // section, so earlier positions still hold. Each placeholder keeps the markers.
        Ignores.Reverse();
        foreach (var item in Ignores)
            query = query.Remove(item.Start, item.Length).Insert(item.Start, $"{Ignore.IgnoreValue}--{item.Start}--Value--{item.Length}--{Ignore.IgnoreValue}");
        #endregion

        var Matches = ParameterRegex.Matches(query);
        var ParameterQuery = query;
        foreach (Match item in Matches)
        {
            int? TempLength = null;
            bool IsMax = false;
            if (item.Groups["length"]?.Length > 0)
            {
                if (int.TryParse(item.Groups["length"].Value, out var Length))
                    TempLength = Length;
                else if (item.Groups["length"].Value.ToLower() == "max")
                    IsMax = true;
            }
            // A declared type name that is a SqliteType name, ignoring case, gives that type; any
            // other, such as int or a TABLE(...) type, gives Text. TypeName keeps the name as declared.
            Parameters.Add(new QueryParameter(item.Groups["Parameter"].Value,
                Enum.TryParse<SqliteType>(item.Groups["type"].Value, true, out var type) ? type : SqliteType.Text, TempLength, IsMax)
                { TypeName = item.Groups["type"].Value });
            // Replace removes every occurrence of the matched declaration text, not only this one.
            ParameterQuery = ParameterQuery.Replace(item.Value, "");
        }

        #region Each placeholder is replaced by its ignored section
        Ignores.Reverse();
        foreach (var item in Ignores)
        {
            // The placeholder plus its surrounding markers is swapped back for the inner text, so
            // the markers are absent from Command.
            ParameterQuery = ParameterQuery.Replace($"{Ignore.IgnoreValue}--{item.Start}--Value--{item.Length}--{Ignore.IgnoreValue}",
                item.Value);
        }
        #endregion

        // The trim also drops a leading byte-order mark left by file-loaded scripts.
        Command = ParameterQuery.Trim(new char[] { '\n', '\r', ' ', '\t', '\ufeff' });
    }

    public string Command { get; }
    public IList<QueryParameter> Parameters { get; }

    public class QueryParameter : IEquatable<QueryParameter>
    {
        public QueryParameter(string name, SqliteType type, int? length, bool isMaxLength)
        {
            Name = name;
            Type = type;
            Length = length;
            IsMaxLength = isMaxLength;
        }

        public bool Equals(QueryParameter? other)
        {
            // Names compare case-insensitively. Length and IsMaxLength are not compared.
            if (Name.ToLower() == other?.Name.ToLower() && Type == other.Type)
                return true;
            return false;
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as QueryParameter);
        }

        public override int GetHashCode()
        {
            // Built from what Equals compares, so equal parameters hash alike.
            return HashCode.Combine(Name.ToLower(), Type);
        }

        public static bool operator ==(QueryParameter? parameterOne, QueryParameter? parameterTwo)
        {
            if (parameterOne is null || parameterTwo is null)
                return Object.Equals(parameterTwo, parameterOne);
            return parameterOne.Equals(parameterTwo);
        }

        public static bool operator !=(QueryParameter? parameterOne, QueryParameter? parameterTwo) => !(parameterOne == parameterTwo);
        public string Name { get; }
        public SqliteType Type { get; }
        public bool IsMaxLength { get; }
        public int? Length { get; }
        public string? TypeName { get; set; }

    }

    class Ignore
    {
        public const string IgnoreValue = "--IGNORE--";
        public int Start { get; set; }
        public int Length { get; set; }
        private string? prvValue;
        public string Value
        {
            get => prvValue ?? "";
            set => prvValue = value.Replace(IgnoreValue, "");
        }
    }
}
