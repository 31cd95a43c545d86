// Stand-in for SQL Server Compact's connection: Open holds the database file that the connection
// string's Data Source names open until Close.
using System.IO;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : IDisposable
    {
        private readonly string _connectionString;
        private FileStream _file;

        public SqlCeConnection(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Fails when the database file is missing.
        /// </summary>
        public void Open()
        {
            _file = new FileStream(SqlCeEngine.GetDataSource(_connectionString), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
        }

        public void Close()
        {
            if (_file != null)
            {
                _file.Dispose();
                _file = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
