// Stand-ins for the host data framework's database connection, command and parameter. The
// database work is handed on to Microsoft.Data.Sqlite: a SQLite database file stands for the
// company data folder, and a connection string is SQLite's.
using System;
using System.Collections.Generic;
using System.Data;

using Microsoft.Data.Sqlite;

namespace Sage.Data.CRE
{
    public class tsDbConnection
    {
        private readonly SqliteConnection _connection = new SqliteConnection();

        public string ConnectionString
        {
            get { return _connection.ConnectionString; }
            set { _connection.ConnectionString = value; }
        }

        public void Open()
        {
            _connection.Open();
        }

        public void Close()
        {
            _connection.Close();
        }

        public tsDbCommand CreateCommand()
        {
            return new tsDbCommand(_connection.CreateCommand());
        }
    }

    public class tsDbCommand
    {
        private readonly SqliteCommand _command;
        private readonly List<tsDbDataParameter> _parameters = new List<tsDbDataParameter>();

        internal tsDbCommand(SqliteCommand command)
        {
            _command = command;
        }

        public string CommandText { get; set; }

        public CommandType CommandType { get; set; }

        public List<tsDbDataParameter> Parameters
        {
            get { return _parameters; }
        }

        /// <summary>
        /// Runs the command with its parameters and returns its result as a DataSet. The catalog
        /// stored procedures of a data folder are answered from SQLite's own catalog.
        /// </summary>
        public object Execute(out int returnValue)
        {
            string sql = CommandText;
            string tableName = "Table";

            if (CommandType == CommandType.StoredProcedure)
            {
                switch (CommandText)
                {
                    case "sp_getTableNames":
                        sql = "SELECT name AS TABLE_NAME FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name";
                        tableName = "TableNames";
                        break;
                    case "sp_getFieldDefinitions":
                        sql = "SELECT name AS Name FROM pragma_table_info(@TableName) ORDER BY cid";
                        tableName = "FieldDefinitions";
                        break;
                    default:
                        throw new NotSupportedException(string.Format("Unknown stored procedure {0}", CommandText));
                }
            }

            _command.CommandText = sql;
            foreach (tsDbDataParameter parameter in _parameters)
            {
                _command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
            }

            DataTable table = new DataTable(tableName);
            using (SqliteDataReader reader = _command.ExecuteReader())
            {
                table.Load(reader);
            }

            DataSet result = new DataSet();
            result.Tables.Add(table);
            returnValue = 0;
            return result;
        }
    }

    public class tsDbDataParameter
    {
        public tsDbDataParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public string ParameterName { get; private set; }

        public object Value { get; private set; }
    }
}
