/*
 * Exposes a COM-callable bridge that forwards a client's Midas data-provider calls and a set of
 * custom calls to a session-based WCF service, turning failures into COM errors or status codes
 * the caller can handle. Set_Appserver must run first, since it is the only place the channel
 * field is assigned and it records the endpoint values. ProgramLogin must run before any
 * reconnect, because it records the login request that InicializaServer replays on the new
 * channel. When a call loses its connection, InicializaServer rebuilds the channel through
 * Set_Appserver and logs in again; some methods then resend the call once, while others only
 * report the error. COM variants arrive as object and are cast to the object arrays the WCF
 * contract expects, with DBNull replaced by a one-element array holding an empty string where a
 * method checks for it.
 */
using System;
using Midas;
using KNmFbl1nBD.ServiceReference;

namespace KNmFbl1nBD
{

    /// <summary>
    /// Lists the custom calls COM clients see besides the Midas IAppServer members; each passes
    /// variants as object, which the implementing class casts to the object arrays of the WCF
    /// contract.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("70A600DE-DB26-453F-BEB1-DD3981A8204F")]
    public interface IServerBridge
    {
        /// <summary>
        /// Must be called before any other member, because until then there is no channel and every
        /// call fails with a NullReferenceException turned into a COM error.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Returns 1 with p_txtError set when the service cannot be reached or times out, instead
        /// of raising a COM error.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// COM-visible implementation of both the custom bridge calls and the Midas IAppServer
    /// interface. Every call goes through one WCF channel with a required service session.
    /// Data-provider calls other than AS_Execute try to recover once from a lost connection;
    /// AS_ApplyUpdates and EjecutarSQL reconnect but are not sent again, because the server may
    /// already have run them. All failures reach the client as COMException.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.Guid("13A94498-8F1A-452B-B864-B487B3084F74")]
    [System.Runtime.InteropServices.ProgId("KNmFbl1nBD.KNmFbl1n")]
    public class ServerBridge : IServerBridge, IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy for the current service session; null until Set_Appserver runs and replaced by
        /// every reconnect.
        /// </summary>
        private IServerBridgeWCF com;
        /// <summary>
        /// Last request given to ProgramLogin, kept for InicializaServer; it is stored before the
        /// cast and the service call, so a request whose login failed is the one replayed.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// Receive the output and error text of a replayed login; the error text becomes the COM
        /// error message when that login returns 1.
        /// </summary>
        private Object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values from the last Set_Appserver call, reused when InicializaServer rebuilds
        /// the channel.
        /// </summary>
        private string g_servidor;
        private string g_servicio;

        /// <summary>
        /// User-facing text appended directly after the exception's type name on a lost connection
        /// or timeout, so the caller sees the type name run straight into this sentence; the custom
        /// calls from BuscarFechaServidor on put two spaces between them.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object vData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull, so the COM client receives a database null
                // instead of an empty variant.
                if (vData == null)
                {
                    return DBNull.Value;
                }
                return vData;
            }
            catch(System.ServiceModel.FaultException ex)
            {
                // A service fault carries the server's own message, so it is passed on without the
                // type name.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A lost connection gets one reconnect and login, but the delta is not sent again:
                // the server may already have applied it. The caller gets the error instead.
                InicializaServer();
                // If InicializaServer itself fails, its COMException leaves in place of this one,
                // carrying the login error text instead of the inactivity message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                // A timeout also rebuilds the channel and logs in again before the error is
                // raised, so the next call starts on a fresh session.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }            

        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null) { CommandText = ""; }
            // Normalises Params into the array the contract expects: DBNull becomes an empty
            // string and is then wrapped, so it travels as { "" }; an object array is sent as is;
            // any other single value, such as 5, is sent as { 5 }.
            if (Params is DBNull) { Params = ""; }
            object[] vParams;
            if (!(Params is DBNull) && Params is object[])
                vParams = ((object[])Params);
            else
            {
                vParams = new object[1];
                vParams[0] = Params;
            }
            try
            {
                var vData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                // Whatever the service hands back through vParams is discarded, and the caller's
                // Params is reset to an empty string.
                Params = "";
                return vData;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // After the reconnect the same request is sent once more with the same arguments;
                // an exception from this second call leaves the method as thrown, because the
                // other catch clauses of this try do not cover code inside a catch block.
                InicializaServer();
                var vData = com.AS_GetRecords(ProviderName, Count,out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                Params = "";
                return vData;
            }
            catch (TimeoutException ex)
            {
                // Unlike AS_DataRequest, AS_GetProviderNames, AS_GetParams and AS_RowRequest, a
                // timeout here also reconnects and resends.
                InicializaServer();
                var vData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                Params = "";
                return vData;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] vParams;
            // Anything other than DBNull is cast before the try, so a non-array variant raises
            // InvalidCastException, which the catch clauses below do not wrap.
            if (!(Data is DBNull))
                vParams = ((object[])Data);
            else
            {
                // DBNull is sent as { "" } so the service always receives an array.
                vParams = new object[1];
                vParams[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, vParams);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A lost connection is retried once on a new channel; a timeout, below, is only
                // reported without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, vParams);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Same single resend after reconnecting as AS_DataRequest.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Resent once on the new channel with the same provider name and OwnerData.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Resent once after the reconnect, as in AS_GetParams.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // No branch here reconnects or resends, and a lost connection is reported with the
                // WCF message alone, so the channel is left as it is until another call's handler
                // rebuilds it.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {                
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                this.g_data_in = p_data_in;

                // The cast sits inside the try, so a non-array input becomes a COM error through
                // the last catch.
                object[] vData_in = (object[])p_data_in;
                object[] vData_Out;
                int vReturn = com.ProgramLogin(vData_in, out vData_Out, out p_txtError);

                p_data_out = vData_Out;
                return vReturn;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A lost connection or timeout is reported through the return value, 1 with the
                // WCF message in p_txtError and a boxed 0 in p_data_out, which is the value
                // InicializaServer tests for.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                // Other failures, including a null channel before Set_Appserver, become COM errors
                // carrying only the message, without the type name.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }
        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] vData_in;
            // DBNull becomes { "" }; any other input is cast before the try, so a non-array fails
            // with InvalidCastException that no catch here converts.
            if (pDataIN is DBNull)
            {
                vData_in = new Object[1];
                vData_in[0] = "";
            }
            else
                vData_in = (Object[])pDataIN;
            
            try
            {
                Object[] vData_Out;
                int vReturn = com.Generic(vData_in, out vData_Out);
                pDataOUT = vData_Out;
                return vReturn;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A lost connection is only reported here; the channel is not rebuilt.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {                
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // From here through AsignaEmpresa no failure triggers a reconnect; each error text
                // joins the type name and the message with two spaces.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                Object[] vData_Out;
                // The cast is inside the try, so a non-array program list reaches the caller as a
                // COM error whose text starts with the InvalidCastException type name.
                object[] vArrPrograma = (object[])pArrPrograma;
                com.BuscarPathProgramaArreglo(vArrPrograma, pStParams, pStTipUsua, pStCodUsua, out vData_Out);
                pDataOUT = vData_Out;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The cast is inside the try, so a non-array input is reported through the last
                // catch as a COM error rather than a raw cast failure.
                Object[] vdataIN = (object[])pDataIN;
                return com.GenerarRMT(vdataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same cast-inside-try handling as GenerarRMT.
                Object[] vdata_in = (Object[])pDataIN;
                com.AsignaEmpresa(vdata_in);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                Object[] vdata_in = (Object[])pDataIN;
                Object[] vdata_Out;
                // The return value and pStError come straight from the service; when an exception
                // is raised instead, the caller receives neither out value.
                int vReturn = com.EjecutarSQL(vdata_in, out vdata_Out, out pStError);
                pDataOUT = vdata_Out;
                return vReturn;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The statement is not sent again after the reconnect, because the server may
                // already have run it.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                // A timeout rebuilds the channel and logs in again too, then raises the same
                // message as a lost connection.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        //Inicialización del Server
        private void InicializaServer()
        {
            // Set_Appserver aborts the old channel before creating the new one, so the old session
            // ends even if the login that follows fails.
            Set_Appserver(g_servidor, g_servicio);
            // Logs in again with the request saved by the last successful-path ProgramLogin call,
            // because the new channel belongs to a new service session. A return value of 1, which
            // ProgramLogin also gives on a communication failure or timeout, is treated as a
            // failed login and raised as a COM error, so no retry runs on a session that never
            // logged in.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // The COM error carries only the login's error text, which after a lost connection
                // or timeout is the WCF message ProgramLogin stored in it.
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }
        /// <summary>
        /// Both values are kept so InicializaServer can rebuild the channel later with the same
        /// endpoint. Each call aborts the channel it replaces, which ends that channel's session.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_servidor = valueA;
            g_servicio = valueB;
            // Abort ends the channel at once without a closing exchange with the service, and
            // unlike Close it does not throw on a faulted channel.
            if (com != null)
            {
                ((System.ServiceModel.IClientChannel)com).Abort();
            }
            // The proxy is taken from the wrapper's Channel property; the wrapper itself is not
            // kept.
            KactusDiscovery.ServiceWrapper<IServerBridgeWCF> vWrapper = new KactusDiscovery.ServiceWrapper<IServerBridgeWCF>(valueA, valueB);
            com = vWrapper.Channel;
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        
        /// <summary>
        /// Finalizador
        /// </summary>
        public void Dispose()
        {
            // A faulted channel is aborted because Close on a faulted WCF channel throws; any
            // other state is closed normally. com is not reset, so a call made after Dispose goes
            // to the closed channel.
            if (com != null)
            {
                System.ServiceModel.IClientChannel vChannel = (System.ServiceModel.IClientChannel)com;
                if (vChannel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    vChannel.Abort();
                }
                else
                {
                    vChannel.Close();
                }
            }
        }
    }
}
