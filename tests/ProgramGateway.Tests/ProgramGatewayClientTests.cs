using System;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace ProgramGateway.Tests
{
    public class ProgramGatewayClientTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// The text the client is expected to append to a failed call's message when a server
        /// restart has dropped the session.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly ServerFixture server;

        public ProgramGatewayClientTests(ServerFixture server)
        {
            this.server = server;
        }

        ProgramGatewayClient Connected(string port = null)
        {
            ProgramGatewayClient gateway = new ProgramGatewayClient();
            gateway.Set_Appserver("localhost", port ?? server.Port);
            return gateway;
        }

        ProgramGatewayClient SignedIn()
        {
            ProgramGatewayClient gateway = Connected();
            Assert.Equal(0, gateway.ProgramLogin(new object[] { ServerFixture.User, ServerFixture.Password }, out _, out _));
            return gateway;
        }

        static object Sql(ProgramGatewayClient gateway, params object[] input)
        {
            Assert.Equal(0, gateway.EjecutarSQL(input, out object rows, out string error));
            return rows;
        }

        [Fact]
        public void ProgramLogin_AcceptsRefusesAndReportsAnUnreachableServer()
        {
            Assert.Equal(0, Connected().ProgramLogin(new object[] { ServerFixture.User, ServerFixture.Password }, out object dataOut, out _));
            Assert.Equal(new object[] { ServerFixture.User }, dataOut);

            Assert.Equal(1, Connected().ProgramLogin(new object[] { ServerFixture.User, "wrong" }, out _, out string refusal));
            Assert.Equal("User or password is not valid", refusal);

            // Nothing is expected to listen on port 1; the client must then return 1 with dataOut
            // 0 and a non-empty error instead of throwing.
            Assert.Equal(1, Connected("1").ProgramLogin(new object[] { ServerFixture.User, ServerFixture.Password }, out dataOut, out string error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void EjecutarSQL_BindsValuesAndReportsABadStatement()
        {
            ProgramGatewayClient gateway = SignedIn();
            // 21 * 2 comes back as 42L because SQLite returns integers as Int64; each row is its
            // own object[].
            Assert.Equal(new object[] { new object[] { 42L, "x" } }, Sql(gateway, "SELECT @p0 * 2, @p1", 21, "x"));

            Assert.Equal(1, gateway.EjecutarSQL(new object[] { "SELEC 1" }, out object rows, out string error));
            Assert.Empty((object[])rows);
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void ProviderCalls_WorkOnOneTable()
        {
            ProgramGatewayClient gateway = SignedIn();
            Sql(gateway, "CREATE TABLE Items (id INTEGER PRIMARY KEY, name TEXT)");
            object owner = null;
            object delta = new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } };
            // The server returns null when no row failed, and the client is expected to surface
            // that as DBNull.
            Assert.Equal(DBNull.Value, gateway.AS_ApplyUpdates("Items", delta, -1, out int errorCount, ref owner));
            Assert.Equal(0, errorCount);
            // Id 1 already exists, so the primary key rejects the row and exactly one error comes
            // back.
            Assert.Single((object[])gateway.AS_ApplyUpdates("Items", new object[] { new object[] { 1, "a" } }, -1, out errorCount, ref owner));
            Assert.Equal(1, errorCount);

            object parameters = DBNull.Value;
            // A null command text must reach the server as "" so it selects the whole table;
            // DBNull parameters are expected to come back as "".
            object rows = gateway.AS_GetRecords("Items", -1, out int recsOut, 0, null, ref parameters, ref owner);
            Assert.Equal(new object[] { new object[] { 1L, "a" }, new object[] { 2L, "b" } }, rows);
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);

            parameters = 2;
            rows = gateway.AS_GetRecords("Items", -1, out recsOut, 0, "SELECT name FROM Items WHERE id = @p0", ref parameters, ref owner);
            Assert.Equal(new object[] { new object[] { "b" } }, rows);
            parameters = DBNull.Value;
            // With DBNull parameters, @p0 is expected to read as "".
            rows = gateway.AS_GetRecords("Items", 1, out recsOut, 0, "SELECT @p0", ref parameters, ref owner);
            Assert.Equal(new object[] { new object[] { "" } }, rows);

            Assert.Contains("Items", (object[])gateway.AS_GetProviderNames());
            Assert.Equal(new object[] { "id", "name" }, gateway.AS_GetParams("Items", ref owner));

            parameters = new object[] { "z", 1 };
            gateway.AS_Execute("Items", "UPDATE Items SET name = @p0 WHERE id = @p1", ref parameters, ref owner);
            // AS_RowRequest matches on the table's first column, here id.
            Assert.Equal(new object[] { 1L, "z" }, gateway.AS_RowRequest("Items", 1, 0, ref owner));

            Assert.Equal(new object[] { "" }, gateway.AS_DataRequest("Items", DBNull.Value));
            // Data that is neither an array nor DBNull is expected to be refused on the client
            // side.
            Assert.Throws<InvalidCastException>(() => gateway.AS_DataRequest("Items", 5));
        }

        [Fact]
        public void ServerServices_Answer()
        {
            ProgramGatewayClient gateway = SignedIn();
            Assert.True(Math.Abs((gateway.BuscarFechaServidor() - DateTime.Now).TotalMinutes) < 1);

            gateway.AsignaEmpresa(new object[] { "C01" });
            gateway.ActualizarSalidas("P07");
            // The server logs the signed-in user and the company set by AsignaEmpresa.
            Assert.True(server.Printed("ActualizarSalidas P07 admin C01"));

            gateway.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "-x", "U", "u1", out object paths);
            Assert.Equal(new object[] { "P1.exe -x", "P2.exe -x" }, paths);
            Assert.Equal(3, gateway.GenerarRMT(new object[] { 1, 2, 3 }));
            Assert.Equal(1, gateway.Generic(DBNull.Value, out object dataOut));
            Assert.Equal(new object[] { "" }, dataOut);

            // Connecting again releases the previous session.
            gateway.Set_Appserver("localhost", server.Port);
            // The old session ends asynchronously, so the log line is awaited for up to ten
            // seconds.
            Assert.True(SpinWait.SpinUntil(() => server.Printed("session ended admin C01"), TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void Calls_BeforeSigningInOrConnecting_ThrowCOMException()
        {
            // A server fault is expected to reach the caller as a COMException carrying the
            // fault's message.
            COMException refused = Assert.Throws<COMException>(() => Connected().Generic(new object[] { 1 }, out _));
            Assert.Equal("Generic: the session has not signed in", refused.Message);
            Assert.Throws<COMException>(() => Connected().ProgramLogin("not an array", out _, out _));

            // Without Set_Appserver the client has no channel, and reports the
            // NullReferenceException as text.
            COMException unset = Assert.Throws<COMException>(() => new ProgramGatewayClient().BuscarFechaServidor());
            Assert.StartsWith("System.NullReferenceException  ", unset.Message);
        }

        [Fact]
        public void AfterARestart_RetryingCallsSignInAgain()
        {
            // One client per operation, so each call below is the first after the restart and has
            // to sign in again.
            ProgramGatewayClient sql = SignedIn(), updates = SignedIn(), records = SignedIn(), names = SignedIn(),
                parameters = SignedIn(), row = SignedIn(), data = SignedIn();
            server.Restart();
            object owner = null, none = DBNull.Value;

            // The restarted server starts with an empty in-memory database, so the table is
            // created again.
            Sql(sql, "CREATE TABLE Again (id INTEGER PRIMARY KEY)");
            Assert.Equal(DBNull.Value, updates.AS_ApplyUpdates("Again", new object[] { new object[] { 5 } }, -1, out _, ref owner));
            Assert.Equal(new object[] { new object[] { 5L } }, records.AS_GetRecords("Again", -1, out _, 0, "", ref none, ref owner));
            Assert.Contains("Again", (object[])names.AS_GetProviderNames());
            Assert.Equal(new object[] { "id" }, parameters.AS_GetParams("Again", ref owner));
            Assert.Equal(new object[] { 5L }, row.AS_RowRequest("Again", 5, 0, ref owner));
            Assert.Equal(new object[] { "d" }, data.AS_DataRequest("Again", new object[] { "d" }));
        }

        [Fact]
        public void AfterARestart_OtherCallsReportTheFailure()
        {
            ProgramGatewayClient generic = SignedIn(), date = SignedIn(), execute = SignedIn(), refused = SignedIn(), retry = SignedIn();
            // The changed password makes the automatic sign-in fail.
            server.Restart("changed");
            object owner = null, parameters = new object[0];
            try
            {
                Assert.EndsWith("Exception" + Inactivity, Assert.Throws<COMException>(() => generic.Generic(new object[] { 1 }, out _)).Message);
                // The second failure leaves the channel faulted.
                Assert.Throws<COMException>(() => generic.Generic(new object[] { 1 }, out _));
                Assert.EndsWith("Exception  " + Inactivity, Assert.Throws<COMException>(() => date.BuscarFechaServidor()).Message);
                // AS_Execute is expected to fail without the inactivity text.
                Assert.DoesNotContain(Inactivity, Assert.Throws<COMException>(() => execute.AS_Execute("T", "SELECT 1", ref parameters, ref owner)).Message);
                // EjecutarSQL retries, so the failed sign-in's refusal is what surfaces.
                Assert.Equal("User or password is not valid", Assert.Throws<COMException>(() => refused.EjecutarSQL(new object[] { "SELECT 1" }, out _, out _)).Message);
                generic.Dispose();
                // A sign-in that cannot reach the server stops the retry.
                server.Dispose();
                Assert.Throws<COMException>(() => retry.AS_GetProviderNames());
            }
            finally
            {
                // Restores the default password so the other tests in this class can sign in.
                server.Restart();
            }
        }
    }
}
