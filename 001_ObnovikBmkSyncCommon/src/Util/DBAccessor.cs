/*
 * Runs SQL against a SQLite file through Mono.Data.Sqlite. Every public call goes through Run.
 * Inside a transaction, Run uses the connection and transaction held between BeginTransaction and
 * Commit or Rollback. Otherwise it opens a fresh connection that is closed when the call returns,
 * so calls made outside a transaction each commit on their own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;

namespace Obnovik.BmkSync.Util
{
    /// <summary>
    /// SQLite数据库访问：事务中共用一个连接，事务外每次调用打开并关闭连接
    /// </summary>
    public class DBAccessor
    {
        private string _ConnectionString;
        private SqliteConnection _Connection;
        private SqliteTransaction _Transaction;

        public DBAccessor(string connectionString)
        {
            _ConnectionString = connectionString;
        }

        /// <summary>
        /// 查询，每一行交给processor转为对象
        /// </summary>
        public List<T> Query<T>(string sql, DBResultSetProcessor processor)
        {
            DataTable table = new DataTable();
            // All rows are copied into a DataTable inside Run, so the connection is already closed
            // before the processor sees any row.
            Run(sql, cmd =>
            {
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        table.Columns.Add(reader.GetName(i), typeof(object));
                    }
                    object[] values = new object[reader.FieldCount];
                    while (reader.Read())
                    {
                        reader.GetValues(values);
                        // Rows.Add copies the values, so one buffer array can be reused for every
                        // row; SQL NULL arrives as DBNull.
                        table.Rows.Add(values);
                    }
                }
                // The 0 only satisfies Run's return type.
                return 0;
            });
            List<T> list = new List<T>();
            foreach (DataRow row in table.Rows)
            {
                // The processor's object is cast to T, so a mismatched type throws
                // InvalidCastException.
                list.Add((T)processor.ProcessRow(row));
            }
            return list;
        }

        /// <summary>
        /// 查询一个值，没有结果或为NULL时返回DBNull.Value
        /// </summary>
        public object QueryOneValue(string sql)
        {
            // ExecuteScalar returns null when the query yields no row.
            return Run(sql, cmd => cmd.ExecuteScalar() ?? DBNull.Value);
        }

        /// <summary>
        /// 执行更新，返回影响的行数
        /// </summary>
        public int Execute(string sql)
        {
            return Run(sql, cmd => cmd.ExecuteNonQuery());
        }

        public void BeginTransaction()
        {
            _Connection = Open();
            // The connection stays open until EndTransaction closes it.
            _Transaction = _Connection.BeginTransaction();
        }

        public void Commit()
        {
            try
            {
                _Transaction.Commit();
            }
            finally
            {
                // The finally block releases the connection even if the commit throws.
                EndTransaction();
            }
        }

        public void Rollback()
        {
            if (_Transaction != null)
            {
                try
                {
                    _Transaction.Rollback();
                }
                finally
                {
                    EndTransaction();
                }
            }
        }

        private void EndTransaction()
        {
            _Transaction.Dispose();
            _Transaction = null;
            _Connection.Close();
            _Connection = null;
        }

        protected SqliteConnection Open()
        {
            SqliteConnection conn = new SqliteConnection(_ConnectionString);
            conn.Open();
            return conn;
        }

        private T Run<T>(string sql, Func<SqliteCommand, T> action)
        {
            if (_Transaction != null)
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, _Connection, _Transaction))
                {
                    return action(cmd);
                }
            }
            using (SqliteConnection conn = Open())
            using (SqliteCommand cmd = new SqliteCommand(sql, conn))
            {
                return action(cmd);
            }
        }
    }
}
