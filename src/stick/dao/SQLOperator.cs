/*
 * Wraps one open SQLite connection and runs raw SQL text on it. Queries hand back a data reader,
 * single updates return the affected row count, and a list of statements runs inside one
 * transaction that either commits all of them or rolls all of them back. The connection is opened
 * in the constructor and released by closeDB, which the finaliser also calls.
 */
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;
using UnityEngine;
using utils;

/// <summary>
/// 数据库
/// </summary>
namespace stick.dao
{
    class SQLOperator
    {
        /// <summary>
        /// This is null after closeDB, so any execute call made after that throws
        /// NullReferenceException.
        /// </summary>
        IDbConnection db_connection;

        /// <summary>
        /// Private, so callers must use the constructor that opens a connection.
        /// </summary>
        SQLOperator() { }

        /// <summary>
        /// 打开一个数据文件
        /// </summary>
        /// <param name="db_path">文件路径，如果文件不存则自动创建文件</param>
        public SQLOperator(string db_path)
        {
            // A failed open is logged and thrown on to the caller.
            try
            {
                // The argument is a full connection string, not a bare path; Server passes
                // "URI=file:" followed by the file path.
                db_connection = new SqliteConnection(db_path);
                db_connection.Open(); //Open data base
            }
            catch (System.Exception e)
            {
                Debug.LogError("Connect to database error!" + e.ToString());
                throw;
            }
        }

        public void closeDB()
        {
            // The connection is closed and disposed whatever its state.
            if (db_connection != null)
            {
                db_connection.Close();
                db_connection.Dispose();
                db_connection = null;
            }
        }

        /// <summary>
        /// Falls back to closeDB when the object is collected without an explicit close.
        /// </summary>
        ~SQLOperator()
        {
            closeDB();
        }

        /// <summary>
        /// 工具方法：执行一条SQL查询
        /// </summary>
        /// <param name="sql">SQL查询语句</param>
        public IDataReader executeQuerySQL(string sql)
        {
            IDbCommand dbcmd = db_connection.CreateCommand();
            dbcmd.CommandText = sql;
            // The command is disposed while the returned reader is still open. The caller reads
            // the rows and must dispose the reader itself.
            IDataReader reader = dbcmd.ExecuteReader();
            dbcmd.Dispose();
            dbcmd = null;

            return reader;
        }

        /// <summary>
        /// 更新一条记录
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <returns>被影像的记录条数</returns>
        public int executeUpdateSQL(string sql)
        {
            IDbCommand dbcmd = db_connection.CreateCommand();
            dbcmd.CommandText = sql;
            // Server compares this count with 0 to decide whether to mirror the change into its
            // in-memory caches.
            int affectedRows = dbcmd.ExecuteNonQuery();
            dbcmd.Dispose();
            dbcmd = null;
            return affectedRows;
        }

        public void executeMultiSQL(List<string> sqlList)
        {
            // One command is reused for every statement, with only its text changing, so all
            // statements run under the transaction bound below.
            IDbCommand dbcmd = db_connection.CreateCommand();
            IDbTransaction dbtran = db_connection.BeginTransaction();
            dbcmd.Connection = db_connection;
            dbcmd.Transaction = dbtran;
            try
            {
                for (int i = 0; i < sqlList.Count; i++)
                {
                    dbcmd.CommandText = sqlList[i];
                    dbcmd.ExecuteNonQuery();
                }
                dbtran.Commit();
            }
            catch (System.InvalidOperationException e)
            {
                // This case is logged and rethrown without attempting a rollback.
                Utils.Log("The Transaction has allready been committed or rolled back: " + e.ToString());
                throw;
            }
            catch (System.Exception e)
            {
                // Any other failure rolls back the whole batch; the error is logged and thrown on,
                // so callers can tell it failed.
                try
                {
                    dbtran.Rollback(); //回滚
                }
                catch (System.Exception e2)
                {
                    Utils.Log("An error occured while trying to rollback transaction..." + e2.ToString());
                }
                Utils.Log("An error occured while trying to commit the transaction... execute roll back " + e.ToString());
                throw;
            }
            finally
            {
                // Runs on success and failure alike, so the transaction and the command are
                // released once per call.
                dbtran.Dispose();
                dbtran = null;

                dbcmd.Dispose();
                dbcmd = null;
            }
        }
    }
}
