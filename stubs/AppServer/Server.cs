// Plain stand-in for the application server, which can't be had here. It hosts IKFdCursoWCF where
// ServiceWrapper looks for it, prints one line a call with what it received, and answers from
// that input alone: it holds no data and runs no SQL.
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;

using KFdCursoBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// One instance a client session. An exception in an operation reaches the caller as a fault
    /// with its message.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Server : IKFdCursoWCF
    {
        /// <summary>
        /// Opens the host at net.tcp://localhost:port/IKFdCursoWCF and returns it.
        /// </summary>
        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(Server));
            host.AddServiceEndpoint(typeof(IKFdCursoWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/" + nameof(IKFdCursoWCF));
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8735;
            Open(port);
            Console.WriteLine("AppServer stand-in listening on port " + port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Prints the operation's name and its arguments, and returns that line.
        /// </summary>
        static string Print(string operation, params object[] received)
        {
            string line = operation + "(" + string.Join(", ", received.Select(Show)) + ")";
            Console.WriteLine(line);
            return line;
        }

        static string Show(object value)
        {
            if (value == null)
                return "null";
            if (value is string)
                return "\"" + value + "\"";
            if (value is Array)
                return "[" + string.Join(", ", ((Array)value).Cast<object>().Select(Show)) + "]";
            return value.ToString();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Print(nameof(AS_ApplyUpdates), ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RecsOut = Params.Length;
            return Print(nameof(AS_GetRecords), ProviderName, Count, Options, CommandText, Params, OwnerData);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Print(nameof(AS_DataRequest), ProviderName, Data);
        }

        public object AS_GetProviderNames()
        {
            return Print(nameof(AS_GetProviderNames));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Print(nameof(AS_GetParams), ProviderName, OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Print(nameof(AS_RowRequest), ProviderName, Row, RequestType, OwnerData);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Print(nameof(AS_Execute), ProviderName, CommandText, Params, OwnerData);
        }

        /// <summary>
        /// pDataIN[0] is the user; an empty user is refused with 1.
        /// </summary>
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Print(nameof(ProgramLogin), (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = string.IsNullOrEmpty(pDataIN[0] as string) ? "Usuario no valido" : "";
            return pStError.Length > 0 ? 1 : 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Print(nameof(Generic), (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            DateTime now = DateTime.Now;
            Print(nameof(BuscarFechaServidor), now);
            return now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Print(nameof(ActualizarSalidas), pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Print(nameof(BuscarPathProgramaArreglo), pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Print(nameof(GenerarRMT), (object)pDataIN);
            return pDataIN.Length;
        }

        /// <summary>
        /// pDataIN[0] is the company; the stand-in has none to assign, so it only reads it.
        /// </summary>
        public void AsignaEmpresa(object[] pDataIN)
        {
            object empresa = pDataIN[0];
            Print(nameof(AsignaEmpresa), (object)pDataIN);
        }

        /// <summary>
        /// pDataIN[0] is the SQL text; an empty text is refused with 1.
        /// </summary>
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Print(nameof(EjecutarSQL), (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = string.IsNullOrEmpty(pDataIN[0] as string) ? "Sentencia SQL vacia" : "";
            return pStError.Length > 0 ? 1 : 0;
        }
    }
}
