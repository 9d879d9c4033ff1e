// Oracle の ODP.NET クライアント (Oracle.DataAccess) と Oracle Database のスタンドイン。
// プログラムの SQL を Npgsql 経由で PostgreSQL 上でそのまま実行する。
using System;
using System.Data;
using System.Globalization;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.DataAccess.Client
{
    /// <summary>
    /// プログラムが使う型（値は対応する PostgreSQL の型）
    /// </summary>
    public enum OracleDbType
    {
        Date = NpgsqlDbType.Date,
        TimeStamp = NpgsqlDbType.Timestamp,
        Int32 = NpgsqlDbType.Integer,
        Decimal = NpgsqlDbType.Numeric
    }

    /// <summary>
    /// バインド変数
    /// </summary>
    public class OracleParameter
    {
        private readonly string _name;
        private readonly OracleDbType? _type;
        private readonly string _sourceColumn;

        public object Value { get; set; }

        public OracleParameter(string parameterName, object obj)
        {
            _name = parameterName;
            Value = obj;
        }

        public OracleParameter(string parameterName, OracleDbType oraType)
        {
            _name = parameterName;
            _type = oraType;
        }

        /// <summary>
        /// In this stub the size argument is ignored, whereas ODP.NET stores it in the parameter's
        /// Size.
        /// </summary>
        public OracleParameter(string parameterName, OracleDbType oraType, int size, string srcColumn)
            : this(parameterName, oraType)
        {
            _sourceColumn = srcColumn;
        }

        internal NpgsqlParameter CreateNpgsqlParameter(DataRow row)
        {
            object value = row != null && _sourceColumn != null ? row[_sourceColumn] : Value;
            NpgsqlParameter p = new NpgsqlParameter();
            p.ParameterName = _name;
            if (_type != null)
            {
                p.NpgsqlDbType = (NpgsqlDbType)_type.Value;
                // 日付型に文字列が渡された場合はその日付・時刻として送る
                if ((_type == OracleDbType.Date || _type == OracleDbType.TimeStamp) && value is string)
                {
                    value = DateTime.Parse((string)value, CultureInfo.InvariantCulture);
                }
            }
            else if (value is string)
            {
                // 型なしで送り、Oracle と同じく列の型に合わせて変換させる
                p.NpgsqlDbType = NpgsqlDbType.Unknown;
            }
            p.Value = value ?? DBNull.Value;
            return p;
        }
    }
}
