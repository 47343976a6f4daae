// Stand-in for Oracle's driver (NuGet Oracle.ManagedDataAccess.Core): no Oracle database can run on these
// machines, so these few members, the ones RouteDA calls, hand the work on to SQLite (Microsoft.Data.Sqlite).
// Its connection string is a SQLite one, e.g. "Data Source=busgis.db". Build with -p:RealOracle=true for the real driver.
using Microsoft.Data.Sqlite;
using Oracle.ManagedDataAccess.Types;
using System.Data;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType
    {
        Varchar2
    }

    public class OracleConnection : SqliteConnection
    {
        public OracleConnection(string connectionString) : base(connectionString)
        {
        }
    }

    public class OracleCommand : SqliteCommand
    {
        public OracleCommand(string commandText, OracleConnection connection) : base(commandText, connection)
        {
        }
    }

    /// <summary>
    /// SQLite 将无前缀的参数名绑定到 :NAME
    /// </summary>
    public class OracleParameter : SqliteParameter
    {
        /// <summary>
        /// This ignores the type argument and binds every parameter as text, unlike Oracle's
        /// driver.
        /// </summary>
        public OracleParameter(string parameterName, OracleDbType type, ParameterDirection direction)
            : base(parameterName, SqliteType.Text)
        {
            Direction = direction;
        }
    }

    public static class OracleDataReaderExtensions
    {
        public static OracleClob GetOracleClob(this SqliteDataReader reader, int i)
        {
            return new OracleClob(reader.GetString(i));
        }
    }
}

namespace Oracle.ManagedDataAccess.Types
{
    public class OracleClob
    {
        public OracleClob(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
