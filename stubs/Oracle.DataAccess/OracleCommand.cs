// Oracle の ODP.NET クライアント (Oracle.DataAccess) と Oracle Database のスタンドイン。
// プログラムの SQL を Npgsql 経由で PostgreSQL 上でそのまま実行する。
using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;

namespace Oracle.DataAccess.Client
{
    /// <summary>
    /// SQL 文。:p1 形式のバインド変数は Npgsql がそのまま受け付ける。
    /// </summary>
    public class OracleCommand : IDisposable
    {
        public OracleConnection Connection { get; set; }
        public string CommandText { get; set; }
        public List<OracleParameter> Parameters { get; } = new List<OracleParameter>();
        // Npgsql は常に名前でバインドする（プログラムは位置でバインドする文でもパラメータを出現順に追加している）
        public bool BindByName { get; set; }

        public int ExecuteNonQuery()
        {
            using (NpgsqlCommand cmd = CreateNpgsqlCommand(null))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// PostgreSQL 用のコマンドを作る。row があればパラメータの値はそのソース列から取る。
        /// </summary>
        internal NpgsqlCommand CreateNpgsqlCommand(DataRow row)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(CommandText, Connection.Npgsql);
            foreach (OracleParameter p in Parameters)
            {
                cmd.Parameters.Add(p.CreateNpgsqlParameter(row));
            }
            return cmd;
        }

        public void Dispose()
        {
        }
    }
}
