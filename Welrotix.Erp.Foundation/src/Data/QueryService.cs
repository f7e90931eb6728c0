using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Welrotix.Erp.Foundation.Data
{
    /// <summary>
    /// Single-value and single-row queries on an open connection.
    /// </summary>
    public class QueryService
    {
        readonly DbConnection connection;

        public QueryService(DbConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// The first column of the first row; DBNull for NULL, null without a row.
        /// </summary>
        public object QueryToObject(string sql)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// The first column of the first row as int; NULL or no row give 0.
        /// </summary>
        public int QueryToInt(string sql)
        {
            var value = QueryToObject(sql);
            return value == null || value is DBNull ? 0 : Convert.ToInt32(value);
        }

        /// <summary>
        /// The first column of the first row as date; NULL or no row give null.
        /// </summary>
        public DateTime? QueryToDateTime(string sql)
        {
            var value = QueryToObject(sql);
            return value == null || value is DBNull ? (DateTime?)null : Convert.ToDateTime(value);
        }

        /// <summary>
        /// The first row by column name; NULL columns, unknown names and a missing row give null.
        /// </summary>
        public QueryRow QueryToRow(string sql)
        {
            var row = new QueryRow();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        }
                    }
                }
            }
            return row;
        }
    }

    /// <summary>
    /// A row read by QueryToRow; column names are case-insensitive.
    /// </summary>
    public class QueryRow : Dictionary<string, object>
    {
        public QueryRow()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public new object this[string column]
        {
            get
            {
                object value;
                return TryGetValue(column, out value) ? value : null;
            }
            set { base[column] = value; }
        }
    }
}
