/*
 * Keeps a single setup string in one MEMO column of one table inside an Access database file,
 * reached through the ACE OLE DB provider. Each operation opens its own connection under a shared
 * lock, runs a delegate against it and disposes the connection afterwards. CreateOrUpdateDbTable
 * makes sure the table and its Setup column exist, which the insert and select depend on. Save2Db
 * replaces the stored value by deleting every row and inserting one, so IsEmpty and ReadRow can
 * treat the table as holding zero or one row.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using EntityFrameworkCore.Jet.Data;
using System.Runtime.Versioning;

namespace AncientMdbProvider
{
    [SupportedOSPlatform("windows")]
    public class AncientMdbManager : IMdbManager
    {
        /// <summary>
        /// Built once in the constructor; every operation creates a fresh connection from it.
        /// </summary>
        private readonly string _connectionString;
        private const string TableName = "IEEE519Configuration";

        /// <summary>
        /// Monitor locks are reentrant, so Save2Db can hold this lock while ClearRows and
        /// AddTableRow take it again on the same thread. It only serializes calls on this instance.
        /// </summary>
        private readonly object _operationLocker = new();

        /// <summary>
        /// Checks only that the file exists and builds the connection string. Nothing is opened
        /// here, so a missing provider or unreadable file surfaces on the first operation.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public AncientMdbManager(string mdbFilePath)
        {
            // Validate the file path
            if (!File.Exists(mdbFilePath))
                throw new FileNotFoundException("Site file not found.", mdbFilePath);

            // Create and validate the connection string
            _connectionString = new JetConnectionStringBuilder(DataAccessProviderType.OleDb)
            {
                Provider = "Microsoft.ACE.OLEDB.16.0",
                DataSource = mdbFilePath
            }.ToString();
        }

        public void CreateOrUpdateDbTable()
        {
            ExecuteWithConnection(connection =>
            {
                // Check if the table exists
                var tables = connection.GetSchema("Tables");
                // Scans every table row in the schema and compares names case-insensitively.
                var tableExists = tables.AsEnumerable().Any(row =>
                    string.Equals(row["TABLE_NAME"].ToString(), TableName, StringComparison.OrdinalIgnoreCase));

                if (!tableExists)
                {
                    // If the table doesn't exist, create it
                    const string createTableQuery = $"CREATE TABLE [{TableName}] ( Setup MEMO );";

                    ExecuteNonQuery(createTableQuery, connection);
                }
                else
                {
                    // If the table exists, check and add missing columns
                    var columns = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns,
                        new object[] { null, null, TableName, "Setup" });
                    // A null schema result makes this comparison false, so the ALTER is skipped in
                    // that case.
                    if (columns?.Rows.Count == 0)
                    {
                        const string addColumnsQuery =
                            $"ALTER TABLE [{TableName}] ADD COLUMN [Setup] MEMO";

                        ExecuteNonQuery(addColumnsQuery, connection);
                    }
                }
            });
        }

        [SupportedOSPlatform("windows")]
        public bool IsEmpty()
        {
            return ExecuteWithConnection(connection =>
            {
                // Check if the table exists
                var tables = connection.GetSchema("Tables", new string?[]{ null, null, TableName, null });
                // The restriction array filters the schema to this table name only, so zero rows
                // means the table is absent.
                if (tables.Rows.Count == 0)
                    return true; // If the table doesn't exist, consider it empty

                // Check the row count in the table
                var countQuery = $"SELECT COUNT(*) FROM [{TableName}]";
                using var countCommand = new OleDbCommand(countQuery, connection);
                // A null scalar result throws instead of counting as zero.
                var countResult = (int)(countCommand.ExecuteScalar() ?? throw new InvalidOperationException());

                // More than one row is reported as an error rather than as non-empty.
                if (countResult > 1)
                    throw new InvalidOperationException($"The table '{TableName}' contains more than one row.");

                return countResult == 0; // Return true if there are no rows
            });
        }

        [SupportedOSPlatform("windows")]
        public void ClearRows()
        {
            ExecuteWithConnection(connection =>
            {
                // A missing table is treated as nothing to delete. The check matches on the
                // exception's message text.
                try
                {
                    const string query = $"DELETE * FROM [{TableName}]";
                    ExecuteNonQuery(query, connection);
                }
                catch (OleDbException ex) when (ex.Message.Contains("cannot find the input table",
                    StringComparison.CurrentCultureIgnoreCase))
                {
                }
            });
        }

        [SupportedOSPlatform("windows")]
        private void AddTableRow(string json)
        {
            ExecuteWithConnection(connection =>
            {
                string[] columns = ["Setup"];
                var columnNames = $"{string.Join(",", columns)}";
                // For the single column this yields "@Setup0", giving "INSERT INTO
                // [IEEE519Configuration] (Setup) VALUES (@Setup0)". OLE DB binds parameters by
                // position, so they are added in column order.
                var columnsVars = $"@{string.Join(",@", columns)}0";
                // Construct the query for insertion
                var insertQuery =
                    $"INSERT INTO [{TableName}] ({columnNames}) VALUES ({columnsVars})";
                object[] rowData = [json];
                using var command = new OleDbCommand(insertQuery, connection);

                // Add parameters to the command
                for (var i = 0; i < columns.Length; i++)
                    command.Parameters.AddWithValue($"@{columns[i]}0", rowData[i]);

                command.ExecuteNonQuery();
            });
        }

        [SupportedOSPlatform("windows")]
        public string ReadRow()
        {
            return ExecuteWithConnection(connection =>
            {
                string[] columns = ["Setup"];
                var columnNames = $"{string.Join(",", columns)}";

                var selectQuery = $"SELECT {columnNames} FROM [{TableName}]";
                using var selectCommand = new OleDbCommand(selectQuery, connection);
                using var reader = selectCommand.ExecuteReader();
                // Only the first row is read. A NULL Setup value becomes DBNull, whose ToString
                // gives an empty string, so the ?? branch does not catch it.
                if (reader.Read())
                    return reader[columns[0]].ToString() ?? throw new InvalidDataException("DB has no proper setup for IEEE519");

                // Reached when the table has no rows.
                throw new InvalidDataException("DB has no proper setup for IEEE519");
            });
        }

        [SupportedOSPlatform("windows")]
        public void Save2Db(string setupData)
        {
            // Holding the lock across both calls stops other calls on this instance from running
            // between the delete and the insert.
            lock (_operationLocker)
            {
                ClearRows();
                AddTableRow(setupData);
            }
        }

        private void ExecuteWithConnection(Action<OleDbConnection> action)
        {
            lock (_operationLocker)
            {
                // Disposed when the lock scope ends, before the lock is released.
                using var connection = new OleDbConnection(_connectionString);
                connection.Open();
                action(connection);
            }
        }

        private T ExecuteWithConnection<T>(Func<OleDbConnection, T> func)
        {
            lock (_operationLocker)
            {
                using var connection = new OleDbConnection(_connectionString);
                connection.Open();
                return func(connection);
            }
        }

         /// <summary>
         /// Runs on the caller's already open connection and does not take the lock itself.
         /// </summary>
         private static void ExecuteNonQuery(string query, OleDbConnection connection)
        {
            using var command = new OleDbCommand(query, connection);
            command.ExecuteNonQuery();
        }
    }
}
