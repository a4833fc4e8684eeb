// Stand-in for System.Data.SqlServerCe (SQL Server Compact), which is Windows-only and cannot be
// had here. It keeps only the members this project calls and hands the work to SQLite through
// Mono's Mono.Data.Sqlite. The SQL it is given runs as written, except for what SQLite lacks:
// "NONCLUSTERED" is dropped, and "ALTER TABLE t ADD CONSTRAINT c FOREIGN KEY ..." rebuilds t with
// the constraint, so the foreign keys and their cascades are enforced (foreign_keys is on).
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public class SqlCeException : DataException
	{
		public SqlCeException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}

	public class SqlCeEngine : IDisposable
	{
		private string connectionString;

		public SqlCeEngine(string connectionString)
		{
			this.connectionString = connectionString;
		}

		/// <summary>
		/// Creates the empty database file; an existing file is an error, as with SQL Server Compact.
		/// </summary>
		public void CreateDatabase()
		{
			string path = SqlCeConnection.GetDataSource(connectionString);
			if (File.Exists(path))
			{
				throw new SqlCeException("The database file already exists: " + path, null);
			}
			SqliteConnection.CreateFile(path);
		}

		public void Dispose()
		{
		}
	}

	public sealed class SqlCeConnection : IDisposable
	{
		private SqliteConnection connection;

		public SqlCeConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public string ConnectionString { get; private set; }

		public ConnectionState State
		{
			get { return connection == null ? ConnectionState.Closed : connection.State; }
		}

		internal SqliteConnection Connection
		{
			get { return connection; }
		}

		/// <summary>
		/// Resolves "|DataDirectory|" from the AppDomain data, as SQL Server Compact does, when
		/// the connection opens.
		/// </summary>
		internal static string GetDataSource(string connectionString)
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = connectionString;
			string source = (string)builder["Data Source"];
			string dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? string.Empty;
			source = source.Replace("|DataDirectory|", dataDirectory + Path.DirectorySeparatorChar);
			return source.Replace('\\', Path.DirectorySeparatorChar).Replace(
				new string(Path.DirectorySeparatorChar, 2), Path.DirectorySeparatorChar.ToString());
		}

		public void Open()
		{
			string path = GetDataSource(ConnectionString);
			if (!File.Exists(path))
			{
				throw new SqlCeException("The database file cannot be found: " + path, null);
			}
			connection = new SqliteConnection("Data Source=" + path + ";Version=3");
			connection.Open();
			using (SqliteCommand pragma = new SqliteCommand("PRAGMA foreign_keys = ON", connection))
			{
				pragma.ExecuteNonQuery();
			}
		}

		public void Close()
		{
			if (connection != null)
			{
				connection.Close();
				connection.Dispose();
				connection = null;
			}
		}

		public SqlCeCommand CreateCommand()
		{
			return new SqlCeCommand(null, this);
		}

		public void Dispose()
		{
			Close();
		}
	}

	public sealed class SqlCeCommand : IDisposable
	{
		private static readonly Regex addForeignKey = new Regex(
			@"^\s*ALTER\s+TABLE\s+\[?(?<Table>\w+)\]?\s+ADD\s+CONSTRAINT\s+(?<Name>\w+)\s+(?<Key>FOREIGN\s+KEY.*?);?\s*$",
			RegexOptions.IgnoreCase | RegexOptions.Singleline);

		private static readonly Regex nonClustered = new Regex(@"\bNONCLUSTERED\b", RegexOptions.IgnoreCase);

		public SqlCeCommand(string commandText, SqlCeConnection connection)
		{
			CommandText = commandText;
			Connection = connection;
			Parameters = new SqlCeParameterCollection();
		}

		public string CommandText { get; set; }

		public SqlCeConnection Connection { get; set; }

		public SqlCeParameterCollection Parameters { get; private set; }

		private SqliteCommand Create(string text)
		{
			SqliteCommand command = new SqliteCommand(text, Connection.Connection);
			foreach (KeyValuePair<string, object> parameter in Parameters.Values)
			{
				command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
			}
			return command;
		}

		private int Run(string text)
		{
			using (SqliteCommand command = Create(text))
			{
				return command.ExecuteNonQuery();
			}
		}

		public int ExecuteNonQuery()
		{
			Match match = addForeignKey.Match(CommandText);
			if (!match.Success)
			{
				return Run(nonClustered.Replace(CommandText, string.Empty));
			}

			// SQLite cannot add a constraint to a table, so the table is built again with it.
			string table = match.Groups["Table"].Value;
			string definition;
			using (SqliteCommand command = new SqliteCommand(
				"SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @name", Connection.Connection))
			{
				command.Parameters.AddWithValue("@name", table);
				definition = (string)command.ExecuteScalar();
			}
			definition = definition.Substring(0, definition.LastIndexOf(')')) + ",\n CONSTRAINT "
				+ match.Groups["Name"].Value + " " + match.Groups["Key"].Value + ")";
			Run("PRAGMA foreign_keys = OFF");
			Run("PRAGMA legacy_alter_table = ON");
			try
			{
				Run("ALTER TABLE [" + table + "] RENAME TO [" + table + "_rebuilt]");
				Run(definition);
				Run("INSERT INTO [" + table + "] SELECT * FROM [" + table + "_rebuilt]");
				Run("DROP TABLE [" + table + "_rebuilt]");
			}
			finally
			{
				Run("PRAGMA legacy_alter_table = OFF");
				Run("PRAGMA foreign_keys = ON");
			}
			return 0;
		}

		public IDataReader ExecuteReader()
		{
			return Create(CommandText).ExecuteReader(CommandBehavior.Default);
		}

		public object ExecuteScalar()
		{
			using (SqliteCommand command = Create(CommandText))
			{
				return command.ExecuteScalar();
			}
		}

		public void Dispose()
		{
		}
	}

	public sealed class SqlCeParameterCollection
	{
		internal readonly List<KeyValuePair<string, object>> Values = new List<KeyValuePair<string, object>>();

		public void AddWithValue(string parameterName, object value)
		{
			Values.Add(new KeyValuePair<string, object>(parameterName, value));
		}

		public void Clear()
		{
			Values.Clear();
		}
	}
}
