/*
 * Declares the COM interface, under a fixed GUID, that KNmRersw implements. It covers server
 * setup, login and service calls, all of which exchange loosely typed object data with COM
 * clients.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRerswBD
{
    [Guid("BC39B7B5-73B9-4C67-9D97-C9E663CC0C51"), ComVisible(true)]
    public interface IKNmRersw
    {
        void Set_Appserver(string host, string port);
        /// <summary>
        /// The int result is a status. The implementation returns 1 when it cannot reach the
        /// server, with the reason in p_txtError.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        int EjecutaProc(object pDataIn, out object pDataOut, out string pStError);
    }
}
