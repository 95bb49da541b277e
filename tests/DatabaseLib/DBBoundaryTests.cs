/*
 * Exercises DBBoundary, RoundRobinDBBoundary and the SQL text built by SQLStringBuilder against a
 * live local database. xUnit builds a new instance for each test, and its constructor connects and
 * recreates two InnoDB tables: a parent t_padre and a child t_figlio with a foreign key to it.
 * Every test therefore starts from empty tables, and Dispose releases the connection afterwards.
 * The assembly attribute turns off parallel runs because all tests share this one database.
 */
using System;
using System.Collections.Generic;

using DatabaseLib;
using DatabaseLib.DBExceptions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.DatabaseLib
{
    public class DBBoundaryTests : IDisposable
    {
        /// <summary>
        /// Shared by every test. The round-robin test also reuses it for its zero-connection pool.
        /// </summary>
        public static readonly string ConnectionString = DBBoundary.GetStringConnection("localhost", "smsserver", "smsserver", "smsserver");

        private DBBoundary m_db;

        public DBBoundaryTests()
        {
            m_db = new DBBoundary(ConnectionString);
            m_db.Connect();
            // The child is listed before the parent, so t_padre is never dropped while t_figlio's
            // foreign key still refers to it.
            m_db.ExecuteSQL("DROP TABLE IF EXISTS t_figlio, t_padre");
            m_db.ExecuteSQL("CREATE TABLE t_padre (id INT PRIMARY KEY, nome VARCHAR(20)) ENGINE=InnoDB");
            // InnoDB enforces the foreign key. It names this unnamed constraint t_figlio_ibfk_1,
            // which ConstraintErrorsAreClassified expects.
            m_db.ExecuteSQL("CREATE TABLE t_figlio (id INT PRIMARY KEY, padre INT, FOREIGN KEY (padre) REFERENCES t_padre(id)) ENGINE=InnoDB");
        }

        public void Dispose()
        {
            m_db.Dispose();
        }

        [Fact]
        public void QueriesAndUpdatesRoundTrip()
        {
            // The value holds an apostrophe, so the read-back below only matches if the builder
            // escapes it inside the quoted literal.
            m_db.ExecuteSQL(SQLStringBuilder.GetSQLInsert("t_padre", new SQLField("id", 1), new SQLField("nome", "l'uno")));
            // The CLR type of COUNT(*) depends on the driver, so it is normalised to long before
            // being compared with 1L.
            Assert.Equal(1L, Convert.ToInt64(m_db.GetScalar("SELECT COUNT(*) FROM t_padre")));

            SmartDataReader reader = m_db.GetSmartReader("SELECT nome FROM t_padre WHERE id = 1");
            Assert.True(reader.Read());
            Assert.Equal("l'uno", reader.ReadString("nome"));
            // The reader is closed before the same connection runs further commands.
            reader.Reader.Close();

            Assert.Single(m_db.GetTable("SELECT * FROM t_padre").Rows);
            Assert.Equal(1, m_db.SecureExecuteSQL("UPDATE t_padre SET nome = 'due' WHERE id = 1"));
            // No row has id 99, so zero rows are affected, and SecureExecuteSQL raises instead of
            // returning 0.
            Assert.Throws<DBNoRowAffectedException>(() => m_db.SecureExecuteSQL("UPDATE t_padre SET nome = 'due' WHERE id = 99"));
        }

        [Fact]
        public void TransactionRollsBackOnError()
        {
            Assert.Throws<DBDuplicateKeyException>(() => m_db.ExecuteSQLTransaction(new List<string> {
                "INSERT INTO t_padre VALUES (1, 'a')", "INSERT INTO t_padre VALUES (1, 'b')" }));
            // The first insert succeeded before the duplicate failed, yet the count is 0, so the
            // whole batch was rolled back.
            Assert.Equal(0L, Convert.ToInt64(m_db.GetScalar("SELECT COUNT(*) FROM t_padre")));

            // Three entries give 2: the whitespace-only entry adds no affected row. The child
            // insert passes its foreign key because its parent was inserted earlier in the same
            // transaction.
            Assert.Equal(2L, m_db.ExecuteSQLTransaction(new List<string> {
                "INSERT INTO t_padre VALUES (1, 'a')", " ", "INSERT INTO t_figlio VALUES (1, 1)" }));

            // the statement drops the connection, so the rollback fails too
            DBRollbackException rollback = Assert.Throws<DBRollbackException>(() => m_db.ExecuteSQLTransaction(new List<string> {
                "INSERT INTO t_padre VALUES (2, 'b')", "KILL CONNECTION_ID()" }));
            // Besides the failed rollback, the exception keeps the error raised by the statement
            // that triggered it.
            Assert.NotNull(rollback.TransactionOriginalException);
        }

        [Fact]
        public void ConstraintErrorsAreClassified()
        {
            m_db.ExecuteSQL("INSERT INTO t_padre VALUES (1, 'a')");
            Assert.Throws<DBDuplicateKeyException>(() => m_db.ExecuteSQL("INSERT INTO t_padre VALUES (1, 'a')"));
            DBForeignKeyException fk = Assert.Throws<DBForeignKeyException>(() => m_db.ExecuteSQL("INSERT INTO t_figlio VALUES (1, 42)"));
            Assert.Equal("t_figlio_ibfk_1", fk.ForeignKeyName);
            // Assert.Throws checks the exact type, so a syntax error must surface as plain
            // DBException and not as one of its subclasses.
            Assert.Throws<DBException>(() => m_db.ExecuteSQL("SELEC 1"));
        }

        [Fact]
        public void ReportsSizeAndVersion()
        {
            Assert.True(m_db.GetDBSize() > 0);
            Assert.False(String.IsNullOrEmpty(m_db.GetDBVersion()));
        }

        [Fact]
        public void RoundRobinSpreadsCallsOverItsConnections()
        {
            // Pool of two connections. Four calls that yield exactly two distinct CONNECTION_ID
            // values show that both connections were used.
            using (RoundRobinDBBoundary rr = new RoundRobinDBBoundary(RoundRobinDBBoundary.GetStringConnection("localhost", "smsserver", "smsserver", "smsserver"), 2))
            {
                rr.Connect();
                HashSet<object> ids = new HashSet<object>();
                for (int i = 0; i < 4; i++)
                    ids.Add(rr.GetScalar("SELECT CONNECTION_ID()"));
                Assert.Equal(2, ids.Count);
                Assert.Equal(1, rr.ExecuteSQL("INSERT INTO t_padre VALUES (5, 'rr')"));
            }
            using (RoundRobinDBBoundary empty = new RoundRobinDBBoundary(ConnectionString, 0))
            {
                // ThrowsAny accepts DBException or any subclass: a pool with no connections cannot
                // serve a call.
                Assert.ThrowsAny<DBException>(() => empty.GetScalar("SELECT 1"));
            }
        }

        [Fact]
        public void SQLStringBuilderTextRunsOnTheServer()
        {
            // The positional overload fills the columns in table order: id 1, nome "a".
            m_db.ExecuteSQL(SQLStringBuilder.GetSQLInsert("t_padre", 1, "a"));
            // The row is keyed on id 1, so REPLACE overwrites it with nome "b" instead of adding a
            // row.
            m_db.ExecuteSQL(SQLStringBuilder.GetSQLReplace("t_padre", new SQLPrimaryKey("id", 1), new SQLField("nome", "b")));
            m_db.ExecuteSQL(SQLStringBuilder.GetSQLInsert("t_figlio", new SQLField("id", 7), new SQLField("padre", 1)));
            Assert.Equal(1, m_db.ExecuteSQL(SQLStringBuilder.GetSQLUpdate("t_padre", new SQLField("nome", "c"), new SQLConditionField("id", 1))));

            string join = SQLStringBuilder.GetSQLSelect(new SQLSelectFields("t_figlio.id", "nome"),
                new SQLFromInnerJoin("t_figlio", "t_padre", new SQLONField("t_figlio.padre", "t_padre.id")),
                new SQLConditionField("t_padre.id", 0, SQLOperator.GREATER));
            // The builder's select list reads "t_figlio.id, nome". Removing the first column
            // leaves nome, so GetScalar returns the single joined value "c".
            Assert.Equal("c", m_db.GetScalar(join.Replace("t_figlio.id, ", "")));

            string recursive = SQLStringBuilder.GetSQLSelect(new SQLSelectFields("nome"), new SQLFromTable("t_figlio"),
                new SQLFromRecursiveJoin[] { new SQLFromRecursiveLeftJoin("t_padre", new SQLONField("t_figlio.padre", "t_padre.id")) },
                new SQLConditionField("t_figlio.id", 7));
            // The left join brings in the parent row of child 7, whose nome is "c" after the
            // update.
            Assert.Equal("c", m_db.GetScalar(recursive));

            Assert.Equal(1, m_db.ExecuteSQL(SQLStringBuilder.GetSQLDelete("t_figlio", new SQLConditionField("id", 7))));
        }
    }
}
