// Oracle の ODP.NET クライアント (Oracle.DataAccess) と Oracle Database のスタンドイン。
// プログラムの SQL を Npgsql 経由で PostgreSQL 上でそのまま実行する。
using System;
using System.Data;
using Npgsql;

namespace Oracle.DataAccess.Client
{
    /// <summary>
    /// DataTable への読み込みと、変更された行の書き戻し
    /// </summary>
    public class OracleDataAdapter
    {
        public OracleCommand SelectCommand { get; set; }
        public OracleCommand UpdateCommand { get; set; }

        public int Fill(DataTable dataTable)
        {
            return WithOpenConnection(SelectCommand.Connection, () =>
            {
                int count = 0;
                using (NpgsqlCommand cmd = SelectCommand.CreateNpgsqlCommand(null))
                using (NpgsqlDataReader reader = cmd.ExecuteReader())
                {
                    // Oracle は引用符のない列名を大文字で返す
                    string[] names = new string[reader.FieldCount];
                    for (int i = 0; i < names.Length; i++)
                    {
                        names[i] = reader.GetName(i).ToUpperInvariant();
                        if (!dataTable.Columns.Contains(names[i]))
                        {
                            dataTable.Columns.Add(names[i], reader.GetFieldType(i));
                        }
                    }
                    while (reader.Read())
                    {
                        DataRow row = dataTable.NewRow();
                        for (int i = 0; i < names.Length; i++)
                        {
                            row[names[i]] = reader.GetValue(i);
                        }
                        dataTable.Rows.Add(row);
                        row.AcceptChanges();
                        count++;
                    }
                }
                return count;
            });
        }

        public int Update(DataTable dataTable)
        {
            return WithOpenConnection(UpdateCommand.Connection, () =>
            {
                int count = 0;
                // Only rows in the ModifiedCurrent state are written, and an update that affects
                // no row is just counted as zero, whereas ODP.NET also processes added and deleted
                // rows and throws DBConcurrencyException when an update affects no row.
                foreach (DataRow row in dataTable.Select("", "", DataViewRowState.ModifiedCurrent))
                {
                    using (NpgsqlCommand cmd = UpdateCommand.CreateNpgsqlCommand(row))
                    {
                        count += cmd.ExecuteNonQuery();
                    }
                    row.AcceptChanges();
                }
                return count;
            });
        }

        /// <summary>
        /// 接続が閉じていれば開いて実行し、閉じて戻す
        /// </summary>
        private static int WithOpenConnection(OracleConnection connection, Func<int> action)
        {
            bool open = connection.Npgsql.State == ConnectionState.Closed;
            if (open)
            {
                connection.Open();
            }
            try
            {
                return action();
            }
            finally
            {
                if (open)
                {
                    connection.Close();
                }
            }
        }
    }
}
