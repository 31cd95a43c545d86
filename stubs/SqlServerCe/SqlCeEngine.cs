// Stand-in for SQL Server Compact's engine, a Windows-only native library that no registry here
// serves: CreateDatabase makes an empty file where the connection string's Data Source points.
using System.Data.Common;
using System.IO;

namespace System.Data.SqlServerCe
{
    public class SqlCeEngine : IDisposable
    {
        private readonly string _connectionString;

        public SqlCeEngine(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Fails when the file already exists.
        /// </summary>
        public void CreateDatabase()
        {
            using (new FileStream(GetDataSource(_connectionString), FileMode.CreateNew))
            {
            }
        }

        public void Dispose()
        {
        }

        internal static string GetDataSource(string connectionString)
        {
            return (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];
        }
    }
}
