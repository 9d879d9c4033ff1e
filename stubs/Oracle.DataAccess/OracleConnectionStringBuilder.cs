// Oracle の ODP.NET クライアント (Oracle.DataAccess) と Oracle Database のスタンドイン。
// プログラムの SQL を Npgsql 経由で PostgreSQL 上でそのまま実行する。
using System.Data.Common;

namespace Oracle.DataAccess.Client
{
    /// <summary>
    /// 接続文字列の組み立てと読み取り
    /// </summary>
    public class OracleConnectionStringBuilder : DbConnectionStringBuilder
    {
        public string DataSource
        {
            get { return GetString("Data Source"); }
            set { this["Data Source"] = value; }
        }

        public string UserID
        {
            get { return GetString("User Id"); }
            set { this["User Id"] = value; }
        }

        public string Password
        {
            get { return GetString("Password"); }
            set { this["Password"] = value; }
        }

        private string GetString(string keyword)
        {
            object value;
            return TryGetValue(keyword, out value) ? value.ToString() : "";
        }
    }
}
