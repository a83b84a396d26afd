using System;
using System.Runtime.InteropServices;

namespace KFdCursoBD
{
    /// <summary>
    /// COM identity of the business interface. Its GUID and member order must stay fixed for
    /// existing clients.
    /// </summary>
    [ComVisible(true), Guid("CB859408-6C64-43CA-B4D3-B6CD00E7F21A")]
    public interface IKFdCurso
    {
        /// <summary>
        /// Has to be called first, since it creates the service channel that every other member
        /// uses.
        /// valueA is the application server's host and valueB its port.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
}
