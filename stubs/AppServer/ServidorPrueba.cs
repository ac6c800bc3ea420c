// Stand-in for the application server that ServerBridge talks to: a plain in-memory
// implementation of IServerBridgeWCF, one instance per session, so the library can run here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KactusDiscovery;
using KNmFbl1nBD.ServiceReference;

namespace AppServer
{
    // Mono's WCF hides a FaultException's message from the client unless exception details are sent.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorPrueba : IServerBridgeWCF
    {
        public static string g_usuario = "usuario";
        public static string g_clave = "clave";

        // Providers are shared by every session, so their rows survive a reconnect.
        private static Dictionary<string, List<object>> g_proveedores = new Dictionary<string, List<object>>();

        private bool g_conectado;
        private object g_empresa;
        private List<string> g_salidas = new List<string>();

        /// <summary>
        /// Hosts the service at net.tcp://localhost:{pPuerto}/KNmFbl1n.
        /// </summary>
        public static ServiceHost Abrir(int pPuerto)
        {
            ServiceHost vHost = new ServiceHost(typeof(ServidorPrueba));
            SerializadorConTipos.Aplicar(vHost.AddServiceEndpoint(typeof(IServerBridgeWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + pPuerto + "/KNmFbl1n"));
            vHost.Open();
            return vHost;
        }

        private static string Texto(object pValor)
        {
            object[] vArreglo = pValor as object[];
            return vArreglo == null ? Convert.ToString(pValor) : "{" + string.Join(", ", vArreglo.Select(Texto)) + "}";
        }

        private void Recibido(string pOperacion, params object[] pValores)
        {
            Console.WriteLine(pOperacion + " " + Texto(pValores));
            if (pOperacion != "ProgramLogin" && !g_conectado)
            {
                throw new FaultException("La sesión no ha iniciado: ingrese primero con su usuario y clave");
            }
        }

        private static List<object> Filas(string pProveedor)
        {
            List<object> vFilas;
            if (!g_proveedores.TryGetValue(pProveedor, out vFilas))
            {
                vFilas = new List<object>();
                g_proveedores[pProveedor] = vFilas;
            }
            return vFilas;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibido("ProgramLogin", pDataIN);
            g_conectado = pDataIN != null && pDataIN.Length >= 2 && g_usuario.Equals(pDataIN[0]) && g_clave.Equals(pDataIN[1]);
            if (!g_conectado)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            pDataOUT = new object[] { pDataIN[0], OperationContext.Current.SessionId };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Recibido("AsignaEmpresa", pDataIN);
            g_empresa = pDataIN[0];
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Recibido("ActualizarSalidas", pStCodProg);
            g_salidas.Add(pStCodProg);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Recibido("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Recibido("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Recibido("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Recibido("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)("programas/" + p + ".exe")).ToArray();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibido("EjecutarSQL", pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Recibido("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (g_proveedores)
            {
                // Delta is taken as a plain array of rows and appended to the provider's shared
                // list unchanged, ErrorCount is always 0 and the result is always null, whereas
                // DataSnap's AS_ApplyUpdates resolves a change packet against the provider's data
                // and returns the records it could not apply, with their number in ErrorCount.
                Filas(ProviderName).AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Recibido("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object[] vFilas;
            lock (g_proveedores)
            {
                vFilas = Filas(ProviderName).Take(Count == -1 ? int.MaxValue : Count).ToArray();
            }
            RecsOut = vFilas.Length;
            return vFilas;
        }

        public object AS_GetProviderNames()
        {
            Recibido("AS_GetProviderNames");
            lock (g_proveedores)
            {
                return string.Join(",", g_proveedores.Where(p => p.Value.Count > 0).Select(p => p.Key));
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Recibido("AS_GetParams", ProviderName, OwnerData);
            return new object[] { ProviderName, OwnerData };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Recibido("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Recibido("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Recibido("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            // Nothing is run here: the command text, prefixed with the provider name, is only
            // echoed back through OwnerData, unlike DataSnap's AS_Execute, which executes
            // CommandText on the named provider.
            OwnerData = ProviderName + ": " + CommandText;
        }
    }
}
