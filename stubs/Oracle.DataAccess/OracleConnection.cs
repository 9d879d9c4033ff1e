// Oracle の ODP.NET クライアント (Oracle.DataAccess) と Oracle Database のスタンドイン。
// プログラムの SQL を Npgsql 経由で PostgreSQL 上でそのまま実行する。
using System;
using Npgsql;

namespace Oracle.DataAccess.Client
{
    /// <summary>
    /// PostgreSQL への接続。Data Source は簡易接続の形式 host[:port]/service で、
    /// service を PostgreSQL のデータベース名とする（名前だけなら localhost のそのデータベース）。
    /// User Id と Password は PostgreSQL のログイン。
    /// </summary>
    public class OracleConnection : IDisposable
    {
        internal readonly NpgsqlConnection Npgsql;

        public OracleConnection(string connectionString)
        {
            OracleConnectionStringBuilder oracleSB = new OracleConnectionStringBuilder();
            oracleSB.ConnectionString = connectionString;

            NpgsqlConnectionStringBuilder npgsqlSB = new NpgsqlConnectionStringBuilder();
            string dataSource = oracleSB.DataSource;
            int slash = dataSource.IndexOf('/');
            string host = slash < 0 ? "localhost" : dataSource.Substring(0, slash);
            int colon = host.IndexOf(':');
            if (colon >= 0)
            {
                npgsqlSB.Port = int.Parse(host.Substring(colon + 1));
                host = host.Substring(0, colon);
            }
            npgsqlSB.Host = host;
            npgsqlSB.Database = dataSource.Substring(slash + 1);
            npgsqlSB.Username = oracleSB.UserID;
            npgsqlSB.Password = oracleSB.Password;
            Npgsql = new NpgsqlConnection(npgsqlSB.ConnectionString);
        }

        public void Open()
        {
            Npgsql.Open();
        }

        public void Close()
        {
            Npgsql.Close();
        }

        public void Dispose()
        {
            Npgsql.Dispose();
        }
    }
}
