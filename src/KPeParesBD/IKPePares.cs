/*
 * Declares the COM-visible contract that COM clients use for login, server setup and generic data
 * and SQL calls. It has a fixed interface GUID. KPePares implements it by forwarding each call to
 * a WCF service channel.
 */
using System;
using System.Runtime.InteropServices;


namespace KPeParesBD
{
    [ComVisible(true)]
    [Guid("9CC4B9EE-DEAF-4FE2-8A0B-216EB8C6B475")]
    public interface IKPePares
    {
        void Set_Appserver(string servidor, string puerto);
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
