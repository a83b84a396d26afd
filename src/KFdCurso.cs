/*
 * Exposes a COM object whose calls are forwarded to a session-bound WCF service over one shared
 * channel, held in com and built by Set_Appserver. Each method turns the COM variant arguments
 * into object[] arrays, calls the channel, and maps WCF failures onto COMException. Set_Appserver
 * and ProgramLogin record the endpoint and the login input, and InicializaServer uses them to
 * rebuild the channel and log in again. AS_GetRecords, AS_DataRequest, AS_GetProviderNames,
 * AS_GetParams and AS_RowRequest repeat their request once on a new channel after a communication
 * failure. AS_ApplyUpdates and EjecutarSQL rebuild the channel but report the failure, and the
 * other methods only report it.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

using KFdCursoBD.ServiceReference;
using KactusDiscovery;
namespace KFdCursoBD
{
    /// <summary>
    /// AutoDual generates a dual class interface, so COM clients can bind early or late to every
    /// public member, including the IAppServer ones, and the ProgId lets them create the object by
    /// name.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("3E01CBDD-890F-4859-ADAB-272BAAE6D390"), ProgId("KFdCursoBD.KFdCurso")]
    public class KFdCurso : IKFdCurso, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The service contract is session-bound. After a reconnect every later call uses the new
        /// channel, and Set_Appserver aborts the old one.
        /// </summary>
        IKFdCursoWCF com;
        /// <summary>
        /// Login input kept by ProgramLogin so that InicializaServer can send the same data again
        /// after a reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the output of the repeated login. Only InicializaServer writes it, and no
        /// method reads it.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Error text of the repeated login, which becomes the COMException message when that login
        /// returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Endpoint recorded by Set_Appserver, together with g_port, so that a reconnect targets
        /// the same server.
        /// </summary>
        string g_host;
        string g_port;
        /// <summary>
        /// Inactivity notice appended to the exception type name on communication and timeout
        /// failures. The AS_ methods join the two with no separator, while the later methods put
        /// two spaces between them.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public KFdCurso()
        {}

        /// <summary>
        /// Rebuilds the channel from the last endpoint values and logs in again. Only the reconnect
        /// paths call it. Any exception it throws escapes without the COM wrapping the outer catch
        /// blocks give.
        /// </summary>
        private void InicializaServer()
        {
            // Aborts the current channel and replaces it with a new one for the same host and
            // port.
            Set_Appserver(g_host, g_port);
            // ProgramLogin returns 1 for a communication or timeout failure as well as for a
            // server-side login failure, so either case surfaces here as a COMException carrying
            // g_Txterror.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)            
                throw new COMException(g_Txterror);
            
        }
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;
            // Abort is used instead of Close because Close throws on a faulted channel, and a
            // channel being replaced after an error is often faulted.
            if (com != null)
                ((IClientChannel)com).Abort();
            // Every forwarding method calls this Channel. An aborted WCF channel cannot be
            // reopened, so a fresh one is built each time.
            com = new ServiceWrapper<IKFdCursoWCF>(valueA, valueB).Channel;
        }       
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object vResult;
            try
            {
                vResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is sent as DBNull.Value so that the COM caller receives a Null
                // variant instead of an empty reference.
                return (vResult == null) ? DBNull.Value : vResult;
            }
            catch (FaultException e) { throw new System.Runtime.InteropServices.COMException(e.Message); }
            catch (CommunicationException e)
            {
                // The server may already have applied the delta, so it is not sent again: the
                // channel is rebuilt for the next call and the client gets the error. If the
                // reconnect fails, that exception propagates out of the catch block unwrapped.
                InicializaServer();
                // The message is the type name followed directly by the notice, for example
                // "System.TimeoutException" immediately followed by the inactivity text.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message); }
        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Normalises the COM inputs before the call. A null command becomes empty, and a
            // DBNull Params becomes "" and is then wrapped below as { "" }.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] vParams;
            // The service contract takes object[], so a single value is wrapped. For example,
            // Params = 5 is sent as { 5 }, while an object[] { 1, 2 } is passed unchanged.
            if (Params is object[])
                vParams = (object[])Params;
            else
            {
                vParams = new object[1];
                vParams[0] = Params;
            }
            object vResult;
            try
            {                
                vResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                // The server may replace vParams, but the caller's Params is reset to "" and the
                // returned parameters are not passed back.
                Params = "";
                return vResult;
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException)
            {
                InicializaServer();
                // One retry on the rebuilt channel. An exception thrown here is not caught by the
                // sibling catch clauses, so it reaches the COM caller as it is.
                vResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                Params = "";
                return vResult;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                vResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                Params = "";
                return vResult;
            }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message); }

        }
        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Declared outside the try block so that the retry in the CommunicationException
            // handler can send the same array again.
            object[] vData = null;
            try
            {
                // Anything other than DBNull must already be an object[]. Otherwise the cast throws
                // InvalidCastException, which becomes a COMException below.
                if (!(Data is DBNull))
                    vData = (object[])Data;
                else
                {
                    // A DBNull request is sent as the one-element array { "" }.
                    vData = new object[1];
                    vData[0] = "";
                }
                return com.AS_DataRequest(ProviderName, vData);
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException)
            {
                InicializaServer();
                // Only communication failures are retried here. A timeout goes to the caller with
                // the inactivity notice.
                return com.AS_DataRequest(ProviderName, vData);
            }
            catch (TimeoutException e) { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message); }
        }
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException)
            {
                InicializaServer();
                // Same single retry on the rebuilt channel as AS_GetRecords, with no retry on
                // timeout.
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e) { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message); }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException)
            {
                InicializaServer();
                // Retried once after reconnecting. OwnerData is passed by ref again, so the caller
                // sees whatever the second call returns.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e) { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message); }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException)
            {
                InicializaServer();
                // Retried once after reconnecting, with the same Row and RequestType.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e) { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message); }
        }
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Unlike the other AS_ methods, a communication failure here does not rebuild the
                // channel. It is reported with only the exception message.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);                
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException e) { throw new COMException(e.Message); }
            catch (TimeoutException e) { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }
        /// <summary>
        /// Communication and timeout failures return 1, with p_data_out set to the boxed int 0 and
        /// the message in p_txtError, instead of throwing. InicializaServer depends on this.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so a later reconnect repeats exactly what the caller
                // passed.
                g_data_in = p_data_in;
                // A non-array argument throws InvalidCastException, which reaches the caller as a
                // COMException with just its message.
                object[] vDataIN = (object[])p_data_in;
                // vDataIN is reused as the out variable, so the server's array replaces the local
                // reference while g_data_in still holds the original input.
                int result = com.ProgramLogin(vDataIN, out vDataIN, out p_txtError);
                p_data_out = vDataIN;
                return result;
            }

            catch (FaultException faultEx) { throw new COMException(faultEx.Message); }
            catch (CommunicationException ex) { p_data_out = 0; p_txtError = ex.Message; return 1; }
            catch (TimeoutException timeoutEx) { p_data_out = 0; p_txtError = timeoutEx.Message; return 1; }
            catch (Exception ex) { throw new COMException(ex.Message); }
        }
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] v_pDataIN;
            try
            {
                // A DBNull input becomes { "" }, and any other value must already be an object[]
                // or the cast fails into the general catch.
                if (pDataIN is DBNull)
                {
                    v_pDataIN = new object[1];
                    v_pDataIN[0] = "";
                }
                else
                    v_pDataIN = (object[])pDataIN;
                // There is no reconnect here, so an expired session reaches the caller as a
                // COMException and the channel is left as it is.
                int result = com.Generic(v_pDataIN, out v_pDataIN);
                pDataOUT = v_pDataIN;
                return result;
            }

            catch (FaultException faultEx) { throw new COMException(faultEx.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }

        }
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Failures become COMExceptions that put two spaces between the type name and the
                // text, and there is no retry or reconnect.
                return com.BuscarFechaServidor();
            }

            catch (FaultException faultEx) { throw new COMException(faultEx.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        public void ActualizarSalidas(string pStCodProg)
        {            
            try
            {
                // The program code is forwarded as given, and nothing is returned on success.
                com.ActualizarSalidas(pStCodProg);
            }

            catch (FaultException faultEx) { throw new COMException(faultEx.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // A non-array argument fails here and is reported as
                // "System.InvalidCastException", two spaces, then its message.
                object[] vArrPrograma = (object[])pArrPrograma;
                com.BuscarPathProgramaArreglo(vArrPrograma, pStParams, pStTipUsua, pStCodUsua, out vArrPrograma);
                // The server's array is returned in place of the caller's input.
                pDataOUT = vArrPrograma;
            }
            catch (FaultException faultEx) { throw new COMException(faultEx.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }        
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] vArrParameter = (object[])pDataIN;
                // The server's integer result is returned unchanged.
                return com.GenerarRMT(vArrParameter);
            }
            catch (FaultException faultEx) { throw new COMException(faultEx.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] vArrParameter = (object[])pDataIN;
                // The caller's array is sent as given, and no result is returned.
                com.AsignaEmpresa(vArrParameter);
            }

            catch (FaultException faultEx) { throw new COMException(faultEx.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] v_pDataIN;
            try
            {
                v_pDataIN = (object[])pDataIN;
                // pStError comes straight from the server and is returned alongside the result
                // code.
                int result = com.EjecutarSQL(v_pDataIN, out v_pDataIN, out pStError);
                pDataOUT = v_pDataIN;
                return result;
            }
            catch (FaultException faultEx) { throw new COMException(faultEx.Message); }
            catch (CommunicationException ex) 
            { 
                // As in AS_ApplyUpdates, the server may already have run the statement, so it is
                // not sent again: the channel is rebuilt for the next call.
                InicializaServer(); 
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex) 
            { 
                // A timeout is treated like a dropped connection. The channel is rebuilt for the
                // next call and the statement is not sent again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Nothing subscribes this handler.
        /// </summary>
        private void OnChannelFaulted(object sender, EventArgs e)
        {}
        /// <summary>
        /// Close shuts the session down gracefully but throws on a faulted channel, so a faulted
        /// channel is aborted instead.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
    }
}
