/*
 * Runs KNmRersw against one server process that ServerFixture starts once for the whole class.
 * Tables created in one test stay in its in-memory database until a test restarts the server, so a
 * table name can be created only once per run. Tests get a client from Connect (not logged in) or
 * LoggedIn, and Sql asserts a zero result and unwraps the rows. Values read back through SQLite
 * come as long, so expected integers carry an L, while values that are only echoed keep int.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmRerswBD.Tests
{
    // Drives KNmRersw as its COM host does: Set_Appserver, ProgramLogin, then the call.
    public class KNmRerswTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture server;

        public KNmRerswTests(ServerFixture server)
        {
            this.server = server;
        }

        KNmRersw Connect()
        {
            KNmRersw k = new KNmRersw();
            k.Set_Appserver("localhost", server.Port);
            return k;
        }

        KNmRersw LoggedIn()
        {
            KNmRersw k = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, k.ProgramLogin(new object[] { ServerFixture.User, ServerFixture.Password }, out dataOut, out error));
            return k;
        }

        static object[] Sql(KNmRersw k, params object[] dataIn)
        {
            object dataOut;
            string error;
            Assert.Equal(0, k.EjecutarSQL(dataIn, out dataOut, out error));
            return (object[])dataOut;
        }

        [Fact]
        public void ProgramLoginRefusesABadPasswordAndAcceptsTheUser()
        {
            using (KNmRersw k = Connect())
            {
                object dataOut;
                string error;
                Assert.Equal(1, k.ProgramLogin(new object[] { ServerFixture.User, "otra" }, out dataOut, out error));
                Assert.Equal("Usuario o clave no válidos", error);
                Assert.Equal(0, k.ProgramLogin(new object[] { ServerFixture.User, ServerFixture.Password }, out dataOut, out error));
                Assert.Equal(new object[] { ServerFixture.User }, dataOut);
            }
        }

        [Fact]
        public void ALostConnectionIsOpenedAndLoggedInAgain()
        {
            using (KNmRersw k = LoggedIn())
            {
                // A restart gives a new process: its session has no user and its database holds
                // only an empty SALIDAS. The following calls pass only if KNmRersw opens a new
                // channel and logs in again.
                server.Stop();
                server.Start();
                object parameters = DBNull.Value, owner = null;
                int recsOut;
                Assert.Empty((object[])k.AS_GetRecords("SALIDAS", -1, out recsOut, 0, null, ref parameters, ref owner));
                server.Stop();
                server.Start();
                Assert.Equal(new object[] { new object[] { 1L } }, Sql(k, "SELECT 1"));
                server.Stop();
                Exception down = Record.Exception(() => k.EjecutarSQL(new object[] { "SELECT 1" }, out _, out _));
                // Start runs before the assertion, so the server is up for later tests even when
                // the assertion fails.
                server.Start();
                Assert.IsType<COMException>(down);
            }
        }

        [Fact]
        public void AServerFaultReachesTheCallerAsCOMException()
        {
            using (KNmRersw k = Connect())
            {
                // With no login the server faults with "Sesión no iniciada", and the test requires
                // that text as the exception's message.
                COMException e = Assert.Throws<COMException>(() => k.EjecutarSQL(new object[] { "SELECT 1" }, out _, out _));
                Assert.Equal("Sesión no iniciada", e.Message);
            }
        }

        [Fact]
        public void EjecutarSQLReturnsTheRowsOrTheSqlError()
        {
            using (KNmRersw k = LoggedIn())
            {
                Sql(k, "CREATE TABLE CIUDADES (ID, NOMBRE)");
                Sql(k, "INSERT INTO CIUDADES VALUES (?, ?), (?, ?)", 1, "Bogotá", 2, "Cali");
                // Values after the SQL bind to the ? marks in order, so ID > 1 keeps only {2L,
                // "Cali"}.
                Assert.Equal(new object[] { new object[] { 2L, "Cali" } }, Sql(k, "SELECT * FROM CIUDADES WHERE ID > ?", 1));
                object dataOut;
                string error;
                // A SQLite error is not thrown here: the call returns 1 and puts SQLite's message
                // in error.
                Assert.Equal(1, k.EjecutarSQL(new object[] { "SELECT * FROM NADA" }, out dataOut, out error));
                Assert.Contains("no such table: NADA", error);
            }
        }

        [Fact]
        public void EjecutaProcReturnsTheRoutinesValue()
        {
            using (KNmRersw k = LoggedIn())
            {
                object dataOut;
                string error;
                // The server runs SELECT upper(?) with "kactus" bound and returns that single row.
                Assert.Equal(0, k.EjecutaProc(new object[] { "upper", "kactus" }, out dataOut, out error));
                Assert.Equal(new object[] { "KACTUS" }, dataOut);
            }
        }

        [Fact]
        public void AS_GetRecordsReturnsTheProvidersRows()
        {
            using (KNmRersw k = LoggedIn())
            {
                Sql(k, "CREATE TABLE EMPLEADOS (ID, NOMBRE)");
                Sql(k, "INSERT INTO EMPLEADOS VALUES (1, 'Ana'), (2, 'Luis')");
                object parameters = DBNull.Value, owner = null;
                int recsOut;
                // Count -1 takes every row, and a null CommandText makes the server query SELECT *
                // FROM EMPLEADOS.
                object rows = k.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, null, ref parameters, ref owner);
                Assert.Equal(new object[] { new object[] { 1L, "Ana" }, new object[] { 2L, "Luis" } }, rows);
                Assert.Equal(2, recsOut);
                // The DBNull sent as Params must come back as an empty string.
                Assert.Equal("", parameters);
                parameters = new object[] { 2 };
                // A CommandText replaces the table query, and Params fill its ? mark.
                rows = k.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, "SELECT NOMBRE FROM EMPLEADOS WHERE ID = ?", ref parameters, ref owner);
                Assert.Equal(new object[] { new object[] { "Luis" } }, rows);
            }
        }

        [Fact]
        public void AS_ApplyUpdatesInsertsTheDeltaAndReturnsTheFailedRows()
        {
            using (KNmRersw k = LoggedIn())
            {
                Sql(k, "CREATE TABLE CARGOS (ID, NOMBRE)");
                object owner = null;
                int errors;
                object delta = new object[] { new object[] { 1, "Jefe" }, new object[] { 2, "Auxiliar" } };
                // When every row is inserted the server returns null, which must arrive as DBNull.
                Assert.Equal(DBNull.Value, k.AS_ApplyUpdates("CARGOS", delta, -1, out errors, ref owner));
                Assert.Equal(0, errors);
                Assert.Equal(new object[] { new object[] { 2L } }, Sql(k, "SELECT COUNT(*) FROM CARGOS"));
                object[] bad = new object[] { 3 };
                // A one-value row does not fit the two columns, so SQLite rejects the insert and
                // the row comes back in the failed array with errors 1.
                Assert.Equal(new object[] { bad }, k.AS_ApplyUpdates("CARGOS", new object[] { bad }, 0, out errors, ref owner));
                Assert.Equal(1, errors);
            }
        }

        [Fact]
        public void TheOtherAppServerCallsReachTheProvider()
        {
            using (KNmRersw k = LoggedIn())
            {
                Sql(k, "CREATE TABLE BANCOS (ID, NOMBRE)");
                object parameters = new object[] { 7, "Banco" }, owner = null;
                // AS_Execute also stores its Params under BANCOS, and AS_GetParams later returns
                // them. They never pass through SQLite, so they keep their int values.
                k.AS_Execute("BANCOS", "INSERT INTO BANCOS VALUES (?, ?)", ref parameters, ref owner);
                // AS_RowRequest matches Row against the table's first column, which is ID here.
                Assert.Equal(new object[] { 7L, "Banco" }, k.AS_RowRequest("BANCOS", 7, 0, ref owner));
                Assert.Equal(new object[] { 7, "Banco" }, k.AS_GetParams("BANCOS", ref owner));
                Assert.Contains("BANCOS", (object[])k.AS_GetProviderNames());
                // DBNull sent as Data comes back as {""}, the same shape that Generic echoes
                // below.
                Assert.Equal(new object[] { "" }, k.AS_DataRequest("BANCOS", DBNull.Value));
            }
        }

        [Fact]
        public void TheProgramCallsReachTheServer()
        {
            using (KNmRersw k = LoggedIn())
            {
                object dataOut;
                // Generic echoes its input and returns its length, so DBNull must travel as a
                // one-element array holding an empty string.
                Assert.Equal(1, k.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "" }, dataOut);
                Assert.InRange(k.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
                k.AsignaEmpresa(new object[] { "EMP01" });
                k.ActualizarSalidas("NOMINA");
                // The row's EMPRESA is the company that AsignaEmpresa set on this session.
                Assert.Contains(Sql(k, "SELECT PROGRAMA, EMPRESA FROM SALIDAS"), r => ((object[])r).SequenceEqual(new object[] { "NOMINA", "EMP01" }));
                k.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTAB" }, "/p", "A", ServerFixture.User, out dataOut);
                Assert.Equal(new object[] { "NOMINA.exe /p", "CONTAB.exe /p" }, dataOut);
                Assert.Equal(3, k.GenerarRMT(new object[] { 1, 2, 3 }));
            }
        }

        [Fact]
        public void DisposeClosesTheConnection()
        {
            KNmRersw k = LoggedIn();
            k.Dispose();
            // Unlike a lost connection, a disposed client does not reconnect, so the call must
            // throw.
            Assert.Throws<COMException>(() => k.BuscarFechaServidor());
        }
    }
}
