using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

// The stand-in's log lines are read from Console.Out, which every test shares.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KNmIcomsBD.Tests
{
    /// <summary>
    /// Drives KNmIcoms as a COM client does, through IKNmIcoms and Midas.IAppServer, against the
    /// stand-in application server hosted in this process on a free loopback port.
    /// </summary>
    public class KNmIcomsTests : IDisposable
    {
        readonly ServiceHost host;
        readonly string port;
        readonly KNmIcoms knm = new KNmIcoms();
        readonly IKNmIcoms client;
        readonly Midas.IAppServer appServer;
        /// <summary>
        /// The real console, kept so Dispose can put it back for the tests that follow.
        /// </summary>
        readonly TextWriter console = Console.Out;
        readonly StringWriter log = new StringWriter();
        /// <summary>
        /// Targets for the out and ref arguments, shared by the tests. ownerData's "owner" shows up
        /// in the server's log lines.
        /// </summary>
        object output;
        object ownerData = "owner";
        string error;
        int count;

        public KNmIcomsTests()
        {
            // Port 0 lets the OS choose a free port. The listener is stopped so that the host can
            // bind that same port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = AppServer.AppServer.Host(free);
            port = free.ToString();
            // Redirected after the host is open. From here on every line the in-process server
            // writes goes to log.
            Console.SetOut(log);
            client = knm;
            appServer = knm;
            client.Set_Appserver("localhost", port);
        }

        public void Dispose()
        {
            Console.SetOut(console);
            host.Abort();
        }

        void Login()
        {
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out output, out error));
        }

        // One test a job.

        [Fact]
        public void SetAppserverAndProgramLogin()
        {
            object[] login = { "ana", "secret" };
            Assert.Equal(0, client.ProgramLogin(login, out output, out error));
            Assert.Equal(login, (object[])output);
            Assert.Equal("", error);
        }

        [Fact]
        public void Generic()
        {
            Login();
            object[] data = { "report", 7 };
            Assert.Equal(2, client.Generic(data, out output));
            Assert.Equal(data, (object[])output);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas()
        {
            Login();
            client.ActualizarSalidas("PROG01");
            // The job returns nothing, so the log line is the only proof the call reached the
            // server.
            Assert.Contains("ActualizarSalidas PROG01", log.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            Login();
            client.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "-x", "ADM", "ana", out output);
            // Each program name is joined by spaces with the three strings, for example "P1" gives
            // "P1 -x ADM ana".
            Assert.Equal(new object[] { "P1 -x ADM ana", "P2 -x ADM ana" }, (object[])output);
        }

        [Fact]
        public void GenerarRMT()
        {
            Login();
            Assert.Equal(3, client.GenerarRMT(new object[] { "2026", "12", "RMT" }));
        }

        [Fact]
        public void AsignaEmpresa()
        {
            Login();
            client.AsignaEmpresa(new object[] { "EMP01", "Company" });
            // The array becomes Call's params array itself, so its items are logged separated by
            // spaces.
            Assert.Contains("AsignaEmpresa EMP01 Company", log.ToString());
        }

        [Fact]
        public void EjecutarSQL()
        {
            Login();
            object[] sql = { "SELECT 1", "param" };
            Assert.Equal(0, client.EjecutarSQL(sql, out output, out error));
            Assert.Equal(sql, (object[])output);
            Assert.Equal("", error);
        }

        [Fact]
        public void AS_GetProviderNames()
        {
            Login();
            appServer.AS_DataRequest("Clients", new object[] { "a", "b" });
            appServer.AS_RowRequest("Orders", "row", 1, ref ownerData);
            // Each provider call registers its name, so this session's server instance knows only
            // these two.
            Assert.Equal("Clients,Orders", appServer.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecords()
        {
            Login();
            object parameters = new object[] { "p1", "p2" };
            // The result is "Clients" + "|" + the command + "|" + the params joined by commas.
            Assert.Equal("Clients|SELECT * FROM clients|p1,p2",
                appServer.AS_GetRecords("Clients", -1, out count, 0, "SELECT * FROM clients", ref parameters, ref ownerData));
            Assert.Equal(2, count);
            // Params comes back to the caller as empty text after the call.
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_ApplyUpdates()
        {
            Login();
            Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("Clients", "delta", 5, out count, ref ownerData));
            Assert.Equal(0, count);
            Assert.Contains("AS_ApplyUpdates Clients delta 5 owner", log.ToString());
        }

        [Fact]
        public void AS_DataRequest()
        {
            Login();
            Assert.Equal("a,b", appServer.AS_DataRequest("Clients", new object[] { "a", "b" }));
        }

        [Fact]
        public void AS_GetParamsWithAS_Execute()
        {
            Login();
            object parameters = "id=5";
            appServer.AS_Execute("Orders", "DELETE FROM orders WHERE id = :id", ref parameters, ref ownerData);
            // AS_Execute stores the params under the provider name, and AS_GetParams hands them
            // back.
            Assert.Equal("id=5", appServer.AS_GetParams("Orders", ref ownerData));
            Assert.Contains("AS_Execute Orders DELETE FROM orders WHERE id = :id id=5 owner", log.ToString());
        }

        [Fact]
        public void AS_RowRequest()
        {
            Login();
            Assert.Equal("row 1", appServer.AS_RowRequest("Clients", "row 1", 2, ref ownerData));
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            Login();
            knm.Dispose();
            Assert.Throws<COMException>(() => client.Generic(new object[] { "a" }, out output));
        }

        // The rules and error paths the jobs rest on.

        [Fact]
        public void RefusedLoginAndCallsBeforeLogin()
        {
            // An empty user name is refused with code 1 and the server's message. The session
            // stays logged out, so the next job's fault text reaches the caller inside a
            // COMException.
            Assert.Equal(1, client.ProgramLogin(new object[] { "", "secret" }, out output, out error));
            Assert.Equal("The user is not valid", error);
            COMException e = Assert.Throws<COMException>(() => client.Generic(new object[] { "a" }, out output));
            Assert.Contains("Generic: the session has not logged in", e.Message);
        }

        [Fact]
        public void DBNullAndNullAreSentAsEmptyText()
        {
            Login();
            // DBNull arrives at the server as a one-element array holding "", so Generic returns
            // 1.
            Assert.Equal(1, client.Generic(DBNull.Value, out output));
            Assert.Equal(new object[] { "" }, (object[])output);
            Assert.Equal("", appServer.AS_DataRequest("Clients", DBNull.Value));
            object parameters = DBNull.Value;
            // A null command and DBNull params trace to "Clients" + "|" + "" + "|" + "" =
            // "Clients||". The count of 1 is the one-element array holding "".
            Assert.Equal("Clients||", appServer.AS_GetRecords("Clients", -1, out count, 0, null, ref parameters, ref ownerData));
            Assert.Equal(1, count);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void PayloadThatIsNotAnArray()
        {
            // The same wrong payload fails differently through the two interfaces: a COMException
            // from a job, an InvalidCastException from a provider call.
            Assert.Throws<COMException>(() => client.ProgramLogin("ana", out output, out error));
            Assert.Throws<InvalidCastException>(() => appServer.AS_DataRequest("Clients", "a"));
        }

        [Fact]
        public void ServerGone()
        {
            Login();
            KNmIcoms other = new KNmIcoms();
            other.Set_Appserver("localhost", port);
            Assert.Equal(0, other.ProgramLogin(new object[] { "eva" }, out output, out error));
            // Both sessions are still open when the host goes away.
            host.Close();

            // Logging in again still returns 0, but error is not empty.
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out output, out error));
            Assert.NotEmpty(error);
            COMException e = Assert.Throws<COMException>(() => other.Generic(new object[] { "a" }, out output));
            // The other client's call fails with a COMException whose message holds the
            // TimeoutException name followed by its message text.
            Assert.Contains("System.TimeoutExceptionEl tiempo de inactividad ha sido superado", e.Message);
        }

        [Fact]
        public void WritesAreNotSentAgainAfterATimeout()
        {
            Login();
            KNmIcoms other = new KNmIcoms();
            other.Set_Appserver("localhost", port);
            Assert.Equal(0, other.ProgramLogin(new object[] { "eva" }, out output, out error));
            host.Close();
            // Restarted on the same port so that a resent call would have a live server to reach.
            ServiceHost restarted = AppServer.AppServer.Host(int.Parse(port));
            try
            {
                // Cleared so that only calls reaching the restarted server are seen.
                log.GetStringBuilder().Clear();
                Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "UPDATE t SET n = n + 1" }, out output, out error));
                Assert.Throws<COMException>(() => ((Midas.IAppServer)other).AS_ApplyUpdates("Clients", "delta", 0, out count, ref ownerData));
                // Neither write, the SQL update or the applied delta, reached the new server.
                Assert.DoesNotContain("UPDATE", log.ToString());
                Assert.DoesNotContain("AS_ApplyUpdates", log.ToString());
                // A read through the same client then succeeds against the restarted server.
                Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1" }, out output, out error));
            }
            finally
            {
                // Aborted in finally so the port is freed even when an assertion fails.
                restarted.Abort();
            }
        }

        [Fact]
        public void EjecutarSQLHandsBackTheServerError()
        {
            Login();
            // Empty SQL text gives code 1, and the server's message is passed through in error.
            Assert.Equal(1, client.EjecutarSQL(new object[] { "", "param" }, out output, out error));
            Assert.Equal("The SQL text is empty", error);
        }
    }
}
