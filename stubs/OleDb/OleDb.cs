// Stand-in for System.Data.OleDb with the Jet 4.0 provider (Microsoft Access databases and Jet's Excel
// driver), which do not exist here. Compiled into the contact book's assembly, where these types take the
// place of the framework's. Only the members that the contact book calls.
// A database "Data Source" is an SQLite file, handed on to Mono.Data.Sqlite, with Jet's SQL put into SQLite's
// (SELECT TOP n, Now()) and its integers given back as Int32; an "Excel 8.0" source is an .xls workbook,
// handed on to NPOI, where INSERT INTO [Sheet$]([col], ...) VALUES(?, ...) appends a row under the headers.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        DBDate = 133
    }

    public class OleDbParameter
    {
        public object Value { get; set; }
    }

    public class OleDbParameterCollection
    {
        internal readonly List<OleDbParameter> Items = new List<OleDbParameter>();

        public OleDbParameter Add(string name, object value)
        {
            OleDbParameter parameter = new OleDbParameter { Value = value };
            Items.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// The framework's collection keeps the name and type on the new parameter, but this one
        /// keeps neither. The parameter has only a null value, which SQLite receives as DBNull, and
        /// its position alone ties it to a ? placeholder.
        /// </summary>
        public OleDbParameter Add(string name, OleDbType type)
        {
            return Add(name, (object)null);
        }

        public OleDbParameter AddWithValue(string name, object value)
        {
            return Add(name, value);
        }

        public void Clear()
        {
            Items.Clear();
        }
    }

    public class OleDbConnection
    {
        private readonly string _file;
        private readonly bool _excel;
        internal SqliteConnection Sqlite;
        internal HSSFWorkbook Workbook;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            object source;
            builder.TryGetValue("Data Source", out source);
            string dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
            if (((string)source).StartsWith("|DataDirectory|"))
                source = Path.Combine(dataDirectory, ((string)source).Substring(15).TrimStart('\\', '/'));
            _file = (string)source;
            object extended;
            _excel = builder.TryGetValue("Extended Properties", out extended) && extended.ToString().StartsWith("Excel");
        }

        /// <summary>
        /// A missing file throws FileNotFoundException here, whereas the framework's Jet provider
        /// reports an OleDbException.
        /// </summary>
        public void Open()
        {
            // Jet does not create a missing database or workbook
            if (!File.Exists(_file))
                throw new FileNotFoundException("Could not find file '" + _file + "'.", _file);
            if (_excel)
            {
                using (FileStream stream = File.OpenRead(_file))
                    Workbook = new HSSFWorkbook(stream);
            }
            else
            {
                Sqlite = new SqliteConnection("Data Source=" + _file);
                Sqlite.Open();
            }
        }

        public void Close()
        {
            if (Workbook != null)
            {
                using (FileStream stream = File.Create(_file))
                    Workbook.Write(stream);
                Workbook = null;
            }
            if (Sqlite != null)
            {
                Sqlite.Close();
                Sqlite = null;
            }
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand { Connection = this };
        }
    }

    public class OleDbCommand
    {
        private readonly OleDbParameterCollection _parameters = new OleDbParameterCollection();

        public string CommandText { get; set; }

        public OleDbConnection Connection { get; set; }

        public OleDbParameterCollection Parameters
        {
            get { return _parameters; }
        }

        public int ExecuteNonQuery()
        {
            // On a workbook, every statement is parsed as INSERT INTO and counts as one row, so
            // any other statement fails here. Jet's Excel driver also runs statements such as
            // SELECT.
            if (Connection.Workbook != null)
                return InsertRow();
            using (SqliteCommand command = ToSqlite())
                return command.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            using (SqliteCommand command = ToSqlite())
                return FromSqlite(command.ExecuteScalar());
        }

        internal int Fill(DataTable table)
        {
            int rows = 0;
            using (SqliteCommand command = ToSqlite())
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                // Columns are always added, so a table that already has them throws
                // DuplicateNameException. The framework's adapter instead matches existing columns
                // by name and adds only the missing ones.
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    Type type = reader.GetFieldType(i);
                    table.Columns.Add(reader.GetName(i), type == typeof(long) ? typeof(int) : type);
                }
                object[] values = new object[reader.FieldCount];
                for (; reader.Read(); rows++)
                {
                    for (int i = 0; i < values.Length; i++)
                        values[i] = FromSqlite(reader.GetValue(i));
                    table.Rows.Add(values);
                }
            }
            return rows;
        }

        // Jet's integers are 32 bits wide
        private static object FromSqlite(object value)
        {
            return value is long ? (object)Convert.ToInt32(value) : value;
        }

        // Jet's SELECT TOP n becomes SQLite's LIMIT n at the end of the same query, nested ones too
        private SqliteCommand ToSqlite()
        {
            string sql = Regex.Replace(CommandText, @"\bNow\(\)", "datetime('now','localtime')", RegexOptions.IgnoreCase);
            MatchCollection tops = Regex.Matches(sql, @"\bSELECT\s+TOP\s+(\d+)\s+", RegexOptions.IgnoreCase);
            for (int m = tops.Count - 1; m >= 0; m--)
            {
                Match top = tops[m];
                int start = top.Index + top.Length, end = start;
                for (int depth = 0; end < sql.Length; end++)
                {
                    if (sql[end] == '(') depth++;
                    else if (sql[end] == ')' && depth-- == 0) break;
                }
                sql = sql.Substring(0, top.Index) + "SELECT " + sql.Substring(start, end - start) + " LIMIT " + top.Groups[1].Value + sql.Substring(end);
            }
            SqliteCommand command = new SqliteCommand(sql, Connection.Sqlite);
            foreach (OleDbParameter parameter in _parameters.Items)
                command.Parameters.Add(new SqliteParameter { Value = parameter.Value ?? DBNull.Value });
            return command;
        }

        // INSERT INTO [Sheet$]([col], ...) VALUES(?, ...): a new row, each value under the header of its column
        private int InsertRow()
        {
            Match insert = Regex.Match(CommandText, @"INSERT\s+INTO\s+\[(.+?)\$?\]\s*\((.*?)\)\s*VALUES", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            ISheet sheet = Connection.Workbook.GetSheet(insert.Groups[1].Value);
            IRow header = sheet.GetRow(sheet.FirstRowNum);
            IRow row = sheet.CreateRow(sheet.LastRowNum + 1);
            string[] columns = insert.Groups[2].Value.Split(',');
            for (int i = 0; i < columns.Length; i++)
            {
                string column = columns[i].Trim().Trim('[', ']');
                ICell headerCell = null;
                foreach (ICell cell in header)
                    if (cell.ToString() == column) headerCell = cell;
                if (headerCell == null)
                    throw new InvalidOperationException("No header '" + column + "' in sheet " + sheet.SheetName);
                object value = _parameters.Items[i].Value;
                ICell target = row.CreateCell(headerCell.ColumnIndex);
                if (value is double)
                    target.SetCellValue((double)value);
                else
                    target.SetCellValue(value + "");
            }
            return 1;
        }
    }

    public class OleDbDataAdapter
    {
        private readonly OleDbCommand _command;

        public OleDbDataAdapter(OleDbCommand command)
        {
            _command = command;
        }

        public int Fill(DataTable table)
        {
            return _command.Fill(table);
        }
    }
}
