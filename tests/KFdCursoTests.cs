/*
 * Tests KFdCurso end to end against the Server service in the same process, checking each member's
 * result and, for members that return nothing, the line the server printed. ServerFixture opens
 * one Server host for the whole test class and captures everything written to the console.
 * LostReplyProxy sits between a client and its own host and discards the replies to chosen
 * operations after the server has run them. Tests that abort or restart a host open their own on a
 * fresh port, so the shared fixture stays usable.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using AppServer;
using KFdCursoBD.ServiceReference;
using Xunit;

namespace KFdCursoBD.Tests
{
    /// <summary>
    /// One stand-in host for the tests, with the lines it prints kept for the calls that return
    /// nothing.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// Chosen once per fixture, so every test in the class talks to the same port.
        /// </summary>
        public readonly int Port = FreePort();
        /// <summary>
        /// Collects output from every test in the class, so tests record its length first or look
        /// for their own distinctive line.
        /// </summary>
        public readonly StringWriter Printed = new StringWriter();
        readonly ServiceHost host;

        public ServerFixture()
        {
            // Server writes with Console.WriteLine from service threads, so the writer is
            // synchronized; the redirect comes before the host opens so that no call's line is
            // missed.
            Console.SetOut(TextWriter.Synchronized(Printed));
            host = Server.Open(Port);
        }

        /// <summary>
        /// Binding to port 0 lets the operating system pick an unused port, and stopping the
        /// listener frees it for the caller to bind.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            host.Close();
        }
    }

    /// <summary>
    /// A stand-in host behind a proxy that passes each connection on to it, but drops the
    /// connection in place of the reply to a request that names one of the writes: the write is
    /// applied and its reply lost.
    /// </summary>
    public class LostReplyProxy : IDisposable
    {
        /// <summary>
        /// Bound to port 0, so its real port is known only after Start.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly ServiceHost host = new ServiceHost(typeof(Server));

        /// <summary>
        /// Read after listener.Start; before that the endpoint still reports port 0.
        /// </summary>
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <summary>
        /// Each entry in writes is matched as a substring of the request text, such as an operation
        /// name.
        /// </summary>
        public LostReplyProxy(params string[] writes)
        {
            // The host's real listening port; clients only ever see Port.
            int serverPort = ServerFixture.FreePort();
            // Started before the endpoint is added, because the endpoint address reads Port.
            listener.Start();
            // The host listens on its own port but answers to the proxy's address, which is the
            // one the clients put in their messages.
            host.AddServiceEndpoint(typeof(IKFdCursoWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + Port + "/" + nameof(IKFdCursoWCF), new Uri("net.tcp://localhost:" + serverPort + "/" + nameof(IKFdCursoWCF)));
            host.Open();
            // The accept loop runs on a background thread until Dispose stops the listener and
            // AcceptSocket throws.
            Start(() =>
            {
                try
                {
                    while (true)
                    {
                        // Every client connection gets its own new connection to the host, so one
                        // dropped connection leaves later ones working.
                        Socket client = listener.AcceptSocket(), server = new TcpClient("localhost", serverPort).Client;
                        // Shared by the two directions of one connection: the request side sets it
                        // and the reply side reads it.
                        bool write = false;
                        // Requests are always forwarded (the lambda returns false), so the server
                        // still runs a matching write; the flag stays set for the rest of the
                        // connection.
                        Start(() => Pass(client, server, text => { write |= Array.Exists(writes, text.Contains); return false; }));
                        // Once a write has been seen, the first reply data is dropped instead of
                        // forwarded and both sockets close, so the client never gets the answer.
                        Start(() => Pass(server, client, text => write));
                    }
                }
                catch (Exception) { } // the listener has stopped
            });
        }

        static void Start(ThreadStart work)
        {
            // Background threads do not keep the test process alive after the tests end.
            new Thread(work) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Copies what one socket receives to the other, until either closes or drop says to drop
        /// what was received; then closes both.
        /// </summary>
        static void Pass(Socket from, Socket to, Func<string, bool> drop)
        {
            var buffer = new byte[65536];
            int read;
            try
            {
                // Each chunk is decoded as UTF-8 only to look for a name, while the raw bytes are
                // what get forwarded.
                while ((read = from.Receive(buffer)) > 0 && !drop(Encoding.UTF8.GetString(buffer, 0, read)))
                    to.Send(buffer, read, SocketFlags.None);
            }
            catch (Exception) { } // the other direction has closed the sockets
            // Closing both sockets also breaks the Receive on the opposite direction's thread,
            // which then ends through its empty catch.
            from.Close();
            to.Close();
        }

        public void Dispose()
        {
            // Stopping the listener ends the accept loop; connections already relayed close when
            // the host closes.
            listener.Stop();
            host.Close();
        }
    }

    /// <summary>
    /// xUnit creates one ServerFixture for every test in this class and runs those tests one after
    /// another, which keeps the Printed offsets meaningful.
    /// </summary>
    public class KFdCursoTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture server;
        object dataOut;
        string error;
        int count;
        /// <summary>
        /// Passed by ref to several members; the AS_GetParams test expects it to come back
        /// unchanged.
        /// </summary>
        object owner = "propietario";

        public KFdCursoTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// The login result is ignored, so a caller can get a session whose login was refused, as
        /// with the empty user.
        /// </summary>
        KFdCurso LoggedIn(int port, string user = "usuario")
        {
            var curso = new KFdCurso();
            curso.Set_Appserver("localhost", port.ToString());
            curso.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error);
            return curso;
        }

        KFdCurso LoggedIn()
        {
            return LoggedIn(server.Port);
        }

        [Fact]
        public void ProgramLogin_AnswersTheServersOutputOrItsRefusal()
        {
            using (var curso = new KFdCurso())
            {
                curso.Set_Appserver("localhost", server.Port.ToString());
                Assert.Equal(0, curso.ProgramLogin(new object[] { "usuario", "clave" }, out dataOut, out error));
                Assert.Equal(new object[] { "usuario", "clave" }, (object[])dataOut);
                // Server refuses an empty user with 1 and "Usuario no valido".
                Assert.Equal(1, curso.ProgramLogin(new object[] { "" }, out dataOut, out error));
                Assert.Equal("Usuario no valido", error);
            }
            // A separate host on its own port, so aborting it leaves the fixture's host running.
            int port = ServerFixture.FreePort();
            ServiceHost host = Server.Open(port);
            using (var lost = LoggedIn(port))
            {
                host.Abort();
                // With the host gone, the test expects login to report failure with 1 rather than
                // throw.
                Assert.Equal(1, lost.ProgramLogin(new object[] { "usuario", "clave" }, out dataOut, out error));
            }
        }

        [Fact]
        public void Generic_ReturnsTheServersResultAndOutput()
        {
            using (var curso = LoggedIn())
            {
                // Server's Generic returns the array length, here 2, and echoes the array back.
                Assert.Equal(2, curso.Generic(new object[] { "consulta", 1 }, out dataOut));
                Assert.Equal(new object[] { "consulta", 1 }, (object[])dataOut);
            }
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersClock()
        {
            using (var curso = LoggedIn())
                Assert.InRange(curso.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_SendsTheProgram()
        {
            using (var curso = LoggedIn())
            {
                curso.ActualizarSalidas("PROG01");
                // A void call, so the check is the server's printed line.
                Assert.Contains("ActualizarSalidas(\"PROG01\")", server.Printed.ToString());
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsTheServersOutput()
        {
            using (var curso = LoggedIn())
            {
                curso.BuscarPathProgramaArreglo(new object[] { "PROG01", "PROG02" }, "params", "A", "usuario", out dataOut);
                Assert.Equal(new object[] { "PROG01", "PROG02" }, (object[])dataOut);
            }
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServersResult()
        {
            using (var curso = LoggedIn())
                Assert.Equal(3, curso.GenerarRMT(new object[] { "RMT", 2026, "12" }));
        }

        [Fact]
        public void AsignaEmpresa_SendsTheCompany()
        {
            using (var curso = LoggedIn())
            {
                curso.AsignaEmpresa(new object[] { "EMP01" });
                // Server prints an object[] argument in brackets, hence ["EMP01"].
                Assert.Contains("AsignaEmpresa([\"EMP01\"])", server.Printed.ToString());
            }
        }

        [Fact]
        public void EjecutarSQL_ReturnsTheServersOutputOrItsErrorText()
        {
            using (var curso = LoggedIn())
            {
                Assert.Equal(0, curso.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
                Assert.Equal(new object[] { "SELECT 1" }, (object[])dataOut);
                Assert.Equal(1, curso.EjecutarSQL(new object[] { "" }, out dataOut, out error));
                Assert.Equal("Sentencia SQL vacia", error);
            }
        }

        [Fact]
        public void AS_GetRecords_WrapsAScalarParamAndResetsIt()
        {
            using (var curso = LoggedIn())
            {
                object prms = "parametro";
                object result = curso.AS_GetRecords("proveedor", -1, out count, 0, "SELECT 1", ref prms, ref owner);
                // The scalar "parametro" is expected to reach the server as a one-element array,
                // which is also why RecsOut, the Params length, is 1.
                Assert.Equal("AS_GetRecords(\"proveedor\", -1, 0, \"SELECT 1\", [\"parametro\"], \"propietario\")", result);
                Assert.Equal(1, count);
                Assert.Equal("", prms);
            }
        }

        [Fact]
        public void AS_ApplyUpdates_ReturnsDBNullForNoErrors()
        {
            using (var curso = LoggedIn())
            {
                // Server returns null, and KFdCurso is expected to hand back the DBNull.Value
                // singleton, so Assert.Same is used.
                Assert.Same(DBNull.Value, curso.AS_ApplyUpdates("proveedor", new byte[] { 1, 2 }, 0, out count, ref owner));
                Assert.Equal(0, count);
                Assert.Contains("AS_ApplyUpdates(\"proveedor\", [1, 2], 0, \"propietario\")", server.Printed.ToString());
            }
        }

        [Fact]
        public void AS_DataRequest_ReturnsTheServersAnswer()
        {
            using (var curso = LoggedIn())
                Assert.Equal("AS_DataRequest(\"proveedor\", [\"dato\", 7])", curso.AS_DataRequest("proveedor", new object[] { "dato", 7 }));
        }

        [Fact]
        public void AS_GetProviderNames_ReturnsTheServersAnswer()
        {
            using (var curso = LoggedIn())
                Assert.Equal("AS_GetProviderNames()", curso.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams_ReturnsTheServersAnswer()
        {
            using (var curso = LoggedIn())
            {
                Assert.Equal("AS_GetParams(\"proveedor\", \"propietario\")", curso.AS_GetParams("proveedor", ref owner));
                Assert.Equal("propietario", owner);
            }
        }

        [Fact]
        public void AS_RowRequest_ReturnsTheServersAnswer()
        {
            using (var curso = LoggedIn())
                Assert.Equal("AS_RowRequest(\"proveedor\", \"fila\", 1, \"propietario\")", curso.AS_RowRequest("proveedor", "fila", 1, ref owner));
        }

        [Fact]
        public void AS_Execute_SendsTheCommand()
        {
            using (var curso = LoggedIn())
            {
                object prms = 5;
                curso.AS_Execute("proveedor", "UPDATE T SET A = 1", ref prms, ref owner);
                // Unlike AS_GetRecords, AS_Execute is expected to send the scalar 5 unwrapped.
                Assert.Contains("AS_Execute(\"proveedor\", \"UPDATE T SET A = 1\", 5, \"propietario\")", server.Printed.ToString());
            }
        }

        [Fact]
        public void DBNullAndNullArguments_BecomeWhatTheContractNeeds()
        {
            using (var curso = LoggedIn())
            {
                object prms = DBNull.Value;
                // Expected conversions: DBNull params become [""] and a null command text becomes
                // "".
                Assert.Equal("AS_GetRecords(\"proveedor\", 1, 0, \"\", [\"\"], \"propietario\")",
                    curso.AS_GetRecords("proveedor", 1, out count, 0, null, ref prms, ref owner));
                Assert.Equal(1, count);
                Assert.Equal("", prms);
                // DBNull input is expected to become { "" }, so Generic counts 1.
                Assert.Equal(1, curso.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "" }, (object[])dataOut);
                Assert.Equal("AS_DataRequest(\"proveedor\", [\"\"])", curso.AS_DataRequest("proveedor", DBNull.Value));
            }
        }

        [Fact]
        public void AFault_BecomesACOMExceptionWithItsMessage()
        {
            using (var curso = LoggedIn())
            {
                // An empty array makes Server read pDataIN[0] and throw; the fault carries that
                // message back.
                var e = Assert.Throws<COMException>(() => curso.AsignaEmpresa(new object[0]));
                // Comparing with a fresh exception's message keeps the check independent of the
                // runtime's language.
                Assert.Equal(new IndexOutOfRangeException().Message, e.Message);
            }
        }

        [Fact]
        public void AfterARestart_RetryingCallsLogInAgainAndOthersFail()
        {
            int port = ServerFixture.FreePort();
            ServiceHost host = Server.Open(port);
            using (var curso = LoggedIn(port))
            using (var retried = LoggedIn(port))
            using (var refused = LoggedIn(port, ""))
            {
                // Abort and reopen on the same port simulate a server restart, which kills all
                // three sessions' channels.
                host.Abort();
                host = Server.Open(port);
                int printed = server.Printed.ToString().Length;
                try
                {
                    // Generic is expected not to be retried, and to fail with a message ending in
                    // an exception name followed directly by the Spanish re-login text.
                    var e = Assert.Throws<COMException>(() => curso.Generic(new object[] { "consulta" }, out dataOut));
                    Assert.EndsWith("Exception" + "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
                    object prms = "parametro";
                    // AS_GetRecords is expected to succeed on the restarted host for the session
                    // that had logged in.
                    Assert.StartsWith("AS_GetRecords(", (string)retried.AS_GetRecords("proveedor", 1, out count, 0, "SELECT 1", ref prms, ref owner));
                    // The session whose login was refused is expected to fail with the login's
                    // error text.
                    Assert.Equal("Usuario no valido", Assert.Throws<COMException>(() => refused.AS_GetRecords("proveedor", 1, out count, 0, "SELECT 1", ref prms, ref owner)).Message);
                    // Only output after the restart is searched, so this proves that a new login
                    // reached the new host.
                    Assert.Contains("ProgramLogin([\"usuario\", \"clave\"])", server.Printed.ToString().Substring(printed));
                }
                finally
                {
                    // host now refers to the reopened host; the aborted one needs no closing.
                    host.Close();
                }
            }
        }

        [Fact]
        public void AWriteWhoseReplyIsLost_IsNotSentAgainButTheChannelIsRebuilt()
        {
            using (var proxy = new LostReplyProxy("EjecutarSQL", "AS_ApplyUpdates"))
            using (var curso = LoggedIn(proxy.Port))
            {
                int printed = server.Printed.ToString().Length;
                // The server runs the statement but its reply is discarded, so the client is
                // expected to see an error.
                Assert.Throws<COMException>(() => curso.EjecutarSQL(new object[] { "DELETE FROM T" }, out dataOut, out error));
                Assert.Throws<COMException>(() => curso.AS_ApplyUpdates("proveedor", new byte[] { 1 }, 0, out count, ref owner));
                // Success with 1, the length of the one-element array, shows that a new connection
                // was opened after the proxy closed the old one.
                Assert.Equal(1, curso.Generic(new object[] { "consulta" }, out dataOut));
                string sent = server.Printed.ToString().Substring(printed);
                // Exactly one server line each shows that neither write was sent again.
                Assert.Single(Regex.Matches(sent, "EjecutarSQL"));
                Assert.Single(Regex.Matches(sent, "AS_ApplyUpdates"));
            }
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            var curso = LoggedIn();
            curso.Dispose();
            var e = Assert.Throws<COMException>(() => curso.Generic(new object[] { "consulta" }, out dataOut));
            // The message is expected to start with the ObjectDisposedException type name.
            Assert.StartsWith(typeof(ObjectDisposedException).FullName, e.Message);
        }
    }
}
