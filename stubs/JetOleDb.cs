// Stand-in for the Jet engine behind System.Data.OleDb (Mono's OleDb classes are not implemented):
// the OleDbConnection, OleDbCommand and OleDbDataReader members that the library calls, handing the
// work on to SQLite through Mono.Data.Sqlite, the connection string's Data Source being the database
// file. The Jet SQL is run as Jet runs it: what SQLite reads otherwise is rewritten in Jet2Sqlite, the
// VBA functions are registered below, and Jet's text driver (SELECT * INTO t FROM
// [Text;DATABASE=dir].[file#ext], as dir/schema.ini describes the file) is read in ImportText.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal SqliteConnection cn;

        static OleDbConnection()
        {
            SqliteFunction.RegisterFunction(typeof(CInt));
            SqliteFunction.RegisterFunction(typeof(CLng));
            SqliteFunction.RegisterFunction(typeof(CStr));
            SqliteFunction.RegisterFunction(typeof(IsNumeric));
            SqliteFunction.RegisterFunction(typeof(JetLeft));
        }

        public OleDbConnection(string connectionString)
        {
            string file = "";
            foreach (string part in connectionString.Split(';'))
            {
                int i = part.IndexOf('=');
                if (i > 0 && part.Substring(0, i).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    file = part.Substring(i + 1).Trim();
            }
            // SQLite opens the path as it is: the code joins folders with '\'
            if (Path.DirectorySeparatorChar == '/') file = file.Replace('\\', '/');
            cn = new SqliteConnection("Data Source=" + file);
        }

        public void Open() { cn.Open(); }
        public void Close() { cn.Close(); }
        public void Dispose() { cn.Dispose(); }
    }

    public class OleDbCommand : IDisposable
    {
        readonly OleDbConnection connection;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            this.connection = connection;
        }

        public string CommandText { get; set; }

        public int ExecuteNonQuery()
        {
            Match m = Regex.Match(CommandText, @"^\s*SELECT\s+\*\s+INTO\s+\[?(\w+)\]?\s+FROM\s+\[Text;DATABASE=([^;\]]*)[^\]]*\]\.\[([^\]]+)\]\s*$", RegexOptions.IgnoreCase);
            if (m.Success)
                return ImportText(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value.Replace('#', '.'));
            using (SqliteCommand cmd = new SqliteCommand(Jet2Sqlite(CommandText), connection.cn))
                return cmd.ExecuteNonQuery();
        }

        public OleDbDataReader ExecuteReader()
        {
            using (SqliteCommand cmd = new SqliteCommand(Jet2Sqlite(CommandText), connection.cn))
                return new OleDbDataReader(cmd.ExecuteReader());
        }

        public void Dispose() { }

        // Rewrites, outside string literals, what SQLite reads otherwise than Jet
        string Jet2Sqlite(string sql)
        {
            sql = Outside(sql, @"DELETE\s+\*\s+FROM", "DELETE FROM");
            // SQLite reads LEFT( as a join keyword
            sql = Outside(sql, @"\bLEFT\s*\(", "JETLEFT(");
            // Jet's / divides as floating point
            sql = Outside(sql, "/", "*1.0/");
            // + joins text when an operand is CStr(...)
            sql = Outside(sql, @"\+(?=\s*CStr\s*\()", "||");
            // Jet's index names belong to their table
            sql = Outside(sql, @"CREATE\s+INDEX\s+(\w+)\s+ON\s+(\w+)", "CREATE INDEX [${2}_${1}] ON ${2}");
            // Jet ignores an ORDER BY inside a member of a UNION
            sql = Outside(sql, @"ORDER\s+BY\s+[\w.,\s]+?(?=\bUNION\b)", "");
            // INSERT INTO t SELECT ... fills t's columns by the names of the select's columns
            Match m = Regex.Match(sql, @"^\s*INSERT\s+INTO\s+(\w+)\s+(SELECT\b.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (m.Success)
            {
                List<string> targets = new List<string>(), names = new List<string>();
                using (SqliteCommand cmd = new SqliteCommand("PRAGMA table_info([" + m.Groups[1].Value + "])", connection.cn))
                using (SqliteDataReader dr = cmd.ExecuteReader())
                    while (dr.Read()) targets.Add(dr.GetString(1).ToUpperInvariant());
                using (SqliteCommand cmd = new SqliteCommand("SELECT * FROM (" + m.Groups[2].Value + ") LIMIT 0", connection.cn))
                using (SqliteDataReader dr = cmd.ExecuteReader())
                    for (int i = 0; i < dr.FieldCount; i++) names.Add(dr.GetName(i).ToUpperInvariant());
                if (names.TrueForAll(n => targets.Contains(n) && names.IndexOf(n) == names.LastIndexOf(n)))
                    sql = "INSERT INTO " + m.Groups[1].Value + " ([" + string.Join("],[", names) + "]) " + m.Groups[2].Value;
            }
            return sql;
        }

        static string Outside(string sql, string pattern, string replacement)
        {
            return Regex.Replace(sql, "'(?:[^']|'')*'|" + pattern,
                m => m.Value.StartsWith("'") ? m.Value : m.Result(replacement), RegexOptions.IgnoreCase);
        }

        // Jet's text driver: the file goes into a new table, as its section of schema.ini describes it
        int ImportText(string table, string dir, string file)
        {
            Dictionary<string, string> ini = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string section = null;
            foreach (string line in File.ReadAllLines(Path.Combine(dir, "schema.ini"), Encoding.Default))
            {
                string l = line.Trim();
                if (l.StartsWith("["))
                    section = l.Trim('[', ']');
                else if (l.Contains("=") && file.Equals(section, StringComparison.OrdinalIgnoreCase))
                    ini[l.Substring(0, l.IndexOf('=')).Trim()] = l.Substring(l.IndexOf('=') + 1).Trim();
            }
            string format;
            ini.TryGetValue("Format", out format);
            Match d = Regex.Match(format ?? "", @"Delimited\((.)\)", RegexOptions.IgnoreCase);
            char delimiter = d.Success ? d.Groups[1].Value[0] : ',';
            NumberFormatInfo nfi = new NumberFormatInfo();
            if (ini.ContainsKey("DecimalSymbol")) nfi.NumberDecimalSeparator = ini["DecimalSymbol"];

            List<string> names = new List<string>();
            List<bool> numeric = new List<bool>();   // DOUBLE columns; the others are text
            StringBuilder create = new StringBuilder();
            for (int i = 1; ini.ContainsKey("col" + i); i++)
            {
                string[] col = ini["col" + i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string type = col.Length > 1 ? col[1].ToUpperInvariant() : "TEXT";
                numeric.Add(type == "DOUBLE");
                names.Add(col[0]);
                create.Append(i > 1 ? "," : "").Append("[" + col[0] + "] ").Append(numeric[i - 1] ? "DOUBLE" : "TEXT");
            }
            using (SqliteCommand cmd = new SqliteCommand("CREATE TABLE [" + table + "] (" + create + ")", connection.cn))
                cmd.ExecuteNonQuery();

            int rows = 0;
            using (SqliteTransaction tr = connection.cn.BeginTransaction())
            using (SqliteCommand cmd = new SqliteCommand("INSERT INTO [" + table + "] VALUES (" + string.Join(",", names.ConvertAll(n => "?").ToArray()) + ")", connection.cn, tr))
            {
                string header;
                bool skip = ini.TryGetValue("ColNameHeader", out header) && header.Equals("True", StringComparison.OrdinalIgnoreCase);
                foreach (string line in File.ReadAllLines(Path.Combine(dir, file), Encoding.Default))
                {
                    if (skip) { skip = false; continue; }
                    if (line.Trim() == "") continue;
                    string[] fields = line.Split(delimiter);
                    cmd.Parameters.Clear();
                    for (int i = 0; i < names.Count; i++)
                    {
                        // an empty field, or a number that doesn't read, becomes NULL
                        string v = i < fields.Length ? fields[i].Trim() : "";
                        double x;
                        object value = v == "" ? DBNull.Value : (object)v;
                        if (numeric[i])
                            value = double.TryParse(v, NumberStyles.Float, nfi, out x) ? (object)x : DBNull.Value;
                        cmd.Parameters.Add(new SqliteParameter { Value = value });
                    }
                    rows += cmd.ExecuteNonQuery();
                }
                tr.Commit();
            }
            return rows;
        }
    }

    public class OleDbDataReader
    {
        readonly SqliteDataReader dr;

        internal OleDbDataReader(SqliteDataReader dr) { this.dr = dr; }

        public bool Read() { return dr.Read(); }
        public object this[string name] { get { return dr[name]; } }
        public object this[int i] { get { return dr[i]; } }
        public void Close() { dr.Close(); }
    }

    // CInt and CLng: a number or numeric text to a whole number, half to even; an error on other text
    [SqliteFunction(Name = "CLNG", Arguments = 1, FuncType = FunctionType.Scalar)]
    class CLng : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            double x;
            if (args[0] is DBNull) return args[0];
            if (!double.TryParse(Convert.ToString(args[0], CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out x))
                return new InvalidCastException("Data type mismatch in criteria expression: '" + args[0] + "'");
            return (long)Math.Round(x, MidpointRounding.ToEven);
        }
    }

    [SqliteFunction(Name = "CINT", Arguments = 1, FuncType = FunctionType.Scalar)]
    class CInt : CLng { }

    [SqliteFunction(Name = "CSTR", Arguments = 1, FuncType = FunctionType.Scalar)]
    class CStr : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return args[0] is DBNull ? args[0] : Convert.ToString(args[0], CultureInfo.InvariantCulture);
        }
    }

    // Jet's True is -1
    [SqliteFunction(Name = "ISNUMERIC", Arguments = 1, FuncType = FunctionType.Scalar)]
    class IsNumeric : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            double x;
            return !(args[0] is DBNull) && double.TryParse(Convert.ToString(args[0], CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out x) ? -1L : 0L;
        }
    }

    [SqliteFunction(Name = "JETLEFT", Arguments = 2, FuncType = FunctionType.Scalar)]
    class JetLeft : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] is DBNull) return args[0];
            string s = Convert.ToString(args[0], CultureInfo.InvariantCulture);
            return s.Substring(0, Math.Min(s.Length, Convert.ToInt32(args[1])));
        }
    }
}
