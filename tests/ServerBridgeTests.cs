using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using AppServer;
using KNmFbl1nBD;
using Xunit;

namespace KNmFbl1nBD.Tests
{
    /// <summary>
    /// Drives ServerBridge as the client program does, against the stand-in server hosted
    /// in-process on a free loopback port. The stand-in prints each call it receives, which
    /// shows what the bridge sent.
    /// </summary>
    public class ServerBridgeTests : IDisposable
    {
        private int g_puerto;
        private ServiceHost g_host;
        private StringWriter g_recibido = new StringWriter();

        public ServerBridgeTests()
        {
            // Port 0 makes the system pick a free port; the listener is stopped at once so that
            // ServidorPrueba.Abrir can bind the same port.
            TcpListener vLibre = new TcpListener(IPAddress.Loopback, 0);
            vLibre.Start();
            g_puerto = ((IPEndPoint)vLibre.LocalEndpoint).Port;
            vLibre.Stop();
            g_host = ServidorPrueba.Abrir(g_puerto);
            Console.SetOut(TextWriter.Synchronized(g_recibido));
        }

        public void Dispose()
        {
            // Abort, unlike Close, does not wait for the bridge's open sessions to end.
            g_host.Abort();
        }

        /// <summary>
        /// Passes the stand-in's lines on, and drops the connection of the first call of one
        /// operation as soon as the server receives it, so the server still runs it but no reply
        /// reaches the bridge.
        /// </summary>
        private class Cortador : TextWriter
        {
            private TextWriter g_destino;
            private string g_operacion;

            public Cortador(TextWriter pDestino, string pOperacion)
            {
                g_destino = pDestino;
                g_operacion = pOperacion;
            }

            public override Encoding Encoding { get { return g_destino.Encoding; } }

            /// <summary>
            /// Only WriteLine(string) is overridden, which is the overload Recibido uses, so only
            /// such lines are passed on to g_destino.
            /// </summary>
            public override void WriteLine(string value)
            {
                g_destino.WriteLine(value);
                // Recibido writes the operation name followed by a space, so the prefix check
                // matches the whole name only.
                if (g_operacion != null && value.StartsWith(g_operacion + " "))
                {
                    // Clearing the name limits the cut to the first matching call; any later call
                    // of that operation passes through.
                    g_operacion = null;
                    // This runs on the server thread inside the operation, so
                    // OperationContext.Current is that call's server context. Aborting its channel
                    // drops the connection before the reply is sent, while the operation goes on
                    // to finish.
                    OperationContext.Current.Channel.Abort();
                }
            }
        }

        private ServerBridge Bridge()
        {
            ServerBridge vBridge = new ServerBridge();
            // KNmFbl1n is the path at which ServidorPrueba.Abrir hosts its endpoint.
            vBridge.Set_Appserver("localhost:" + g_puerto, "KNmFbl1n");
            return vBridge;
        }

        private ServerBridge Conectado()
        {
            ServerBridge vBridge = Bridge();
            object vOut;
            string vError;
            Assert.Equal(0, vBridge.ProgramLogin(new object[] { "usuario", "clave" }, out vOut, out vError));
            return vBridge;
        }

        [Fact]
        public void ProgramLogin_AceptaElParCorrectoYRechazaLosDemas()
        {
            ServerBridge vBridge = Bridge();
            object vOut;
            string vError;
            Assert.Equal(1, vBridge.ProgramLogin(new object[] { "usuario", "mala" }, out vOut, out vError));
            Assert.Equal("Usuario o clave incorrectos", vError);

            COMException vFalla = Assert.Throws<COMException>(() => vBridge.BuscarFechaServidor());
            Assert.Contains("La sesión no ha iniciado", vFalla.Message);

            Assert.Equal(0, vBridge.ProgramLogin(new object[] { "usuario", "clave" }, out vOut, out vError));
            Assert.Equal("usuario", ((object[])vOut)[0]);
            // The second element is the server session id, which is non-empty.
            Assert.NotEmpty((string)((object[])vOut)[1]);
        }

        [Fact]
        public void LlamadasDelBridge_LleganAlServidorYDevuelvenSuRespuesta()
        {
            ServerBridge vBridge = Conectado();
            object vOut;
            string vError;

            vBridge.AsignaEmpresa(new object[] { "01" });
            vBridge.ActualizarSalidas("NOMINA");
            Assert.Equal(3, vBridge.GenerarRMT(new object[] { "a", "b", "c" }));
            Assert.Equal(2, vBridge.Generic(new object[] { "consulta", 7 }, out vOut));
            Assert.Equal(new object[] { "consulta", 7 }, (object[])vOut);
            Assert.Equal(1, vBridge.Generic(DBNull.Value, out vOut));
            Assert.Equal(new object[] { "" }, (object[])vOut);
            Assert.InRange(vBridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            vBridge.BuscarPathProgramaArreglo(new object[] { "NOMINA" }, "p", "A", "usuario", out vOut);
            Assert.Equal(new object[] { "programas/NOMINA.exe" }, (object[])vOut);
            Assert.Equal(0, vBridge.EjecutarSQL(new object[] { "SELECT 1" }, out vOut, out vError));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])vOut);
            Assert.Equal("", vError);

            string vRecibido = g_recibido.ToString();
            Assert.Contains("AsignaEmpresa {01}", vRecibido);
            Assert.Contains("ActualizarSalidas {NOMINA}", vRecibido);
            Assert.Contains("BuscarPathProgramaArreglo {{NOMINA}, p, A, usuario}", vRecibido);

            COMException vFalla = Assert.Throws<COMException>(() => vBridge.GenerarRMT("no es arreglo"));
            Assert.Contains("InvalidCastException", vFalla.Message);
        }

        [Fact]
        public void Proveedores_GuardanYDevuelvenFilas()
        {
            ServerBridge vBridge = Conectado();
            int vCuenta;
            object vOwner = "";
            object vDelta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            Assert.Equal(DBNull.Value, vBridge.AS_ApplyUpdates("proveedores", vDelta, 0, out vCuenta, ref vOwner));
            Assert.Equal(0, vCuenta);

            object vParams = DBNull.Value;
            // Count 1 means Take(1), so only the first of the two stored rows comes back.
            object[] vFilas = (object[])vBridge.AS_GetRecords("proveedores", 1, out vCuenta, 0, null, ref vParams, ref vOwner);
            Assert.Equal(1, vCuenta);
            Assert.Equal(new object[] { 1, "Ana" }, (object[])vFilas[0]);
            Assert.Equal("", vParams);
            // The logged line shows that a null CommandText arrives as empty text and the
            // DBNull.Value Params as an empty array, even though Params is returned as "".
            Assert.Contains("AS_GetRecords {proveedores, 1, 0, , {}, }", g_recibido.ToString());

            // The provider dictionary is static and shared by every test in the process, so other
            // providers may be listed too; the test only checks that this one is present.
            Assert.Contains("proveedores", ((string)vBridge.AS_GetProviderNames()).Split(','));
            vOwner = "x";
            Assert.Equal(new object[] { "proveedores", "x" }, (object[])vBridge.AS_GetParams("proveedores", ref vOwner));
            Assert.Equal(new object[] { 1 }, (object[])vBridge.AS_RowRequest("proveedores", new object[] { 1 }, 1, ref vOwner));
            Assert.Equal(new object[] { "dato" }, (object[])vBridge.AS_DataRequest("proveedores", new object[] { "dato" }));
            vBridge.AS_Execute("proveedores", "DELETE", ref vParams, ref vOwner);
            Assert.Equal("proveedores: DELETE", vOwner);
        }

        [Fact]
        public void ConexionPerdida_ReconectaUnaVezDondeHayReintento()
        {
            ServerBridge vBridge = Conectado();
            int vCuenta;
            object vOwner = "";
            object vDelta = new object[] { new object[] { 1, "Ana" } };
            vBridge.AS_ApplyUpdates("reconexion", vDelta, 0, out vCuenta, ref vOwner);

            g_host.Abort();
            g_host = ServidorPrueba.Abrir(g_puerto);

            // The log is cleared so that StartsWith checks the first call the new host receives.
            g_recibido.GetStringBuilder().Clear();
            object vParams = "";
            object[] vFilas = (object[])vBridge.AS_GetRecords("reconexion", -1, out vCuenta, 0, "", ref vParams, ref vOwner);
            Assert.Equal(1, vCuenta);
            Assert.Equal(new object[] { 1, "Ana" }, (object[])vFilas[0]);
            // The bridge logged in again with the stored credentials before retrying
            // AS_GetRecords, which then found the row.
            Assert.StartsWith("ProgramLogin {usuario, clave}", g_recibido.ToString());

            g_host.Abort();
            g_host = ServidorPrueba.Abrir(g_puerto);

            object vOut;
            // After a second restart, Generic is not recovered and fails with a COMException
            // carrying this text.
            COMException vFalla = Assert.Throws<COMException>(() => vBridge.Generic(new object[] { 1 }, out vOut));
            Assert.Contains("El tiempo de inactividad ha sido superado", vFalla.Message);

            // A write whose reply is lost after the server ran it is reported, not sent again.
            vBridge = Conectado();
            Console.SetOut(TextWriter.Synchronized(new Cortador(g_recibido, "AS_ApplyUpdates")));
            // The server stores the row, but the reply never arrives, so the bridge throws.
            Assert.Throws<COMException>(() => vBridge.AS_ApplyUpdates("una_vez", vDelta, 0, out vCuenta, ref vOwner));
            // Exactly one row in una_vez shows that AS_ApplyUpdates was not sent a second time.
            Assert.Single((object[])vBridge.AS_GetRecords("una_vez", -1, out vCuenta, 0, "", ref vParams, ref vOwner));

            Console.SetOut(TextWriter.Synchronized(new Cortador(g_recibido, "EjecutarSQL")));
            // This Cortador replaces the earlier one, and the log is cleared so that only
            // EjecutarSQL calls from here on are counted.
            g_recibido.GetStringBuilder().Clear();
            string vError;
            Assert.Throws<COMException>(() => vBridge.EjecutarSQL(new object[] { "UPDATE t SET n = n + 1" }, out vOut, out vError));
            // A single received EjecutarSQL line shows that the statement was not sent again after
            // the lost reply.
            Assert.Single(g_recibido.ToString().Split('\n'), l => l.StartsWith("EjecutarSQL "));
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            ServerBridge vBridge = Conectado();
            vBridge.Dispose();
            object vOut;
            COMException vFalla = Assert.Throws<COMException>(() => vBridge.Generic(new object[] { 1 }, out vOut));
            // After Dispose, each call fails with a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", vFalla.Message);
        }
    }
}
