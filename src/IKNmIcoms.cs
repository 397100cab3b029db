/*
 * COM-visible interface, with a fixed GUID, for the session and utility calls that KNmIcoms offers
 * COM clients beside its AS_ members. Its untyped object parameters let COM variants through, and
 * KNmIcoms casts them to the object arrays the service contract expects.
 */
using System;
using System.Runtime.InteropServices;
using System.CodeDom.Compiler;

namespace KNmIcomsBD
{
    [ComVisible(true)]
    [Guid("3F65BFEB-6BB1-44E1-A61B-9FAEC723A200")]
    public interface IKNmIcoms
    {

        void Set_Appserver(string host, string port);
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
