/*
 * Defines the COM-visible contract, with a fixed GUID, that KNMRTSER implements. Data parameters
 * are typed Object so COM clients can pass variants, and the implementation casts them to object
 * arrays. Set_Appserver has to be called before any other member, because it creates the channel
 * those members use.
 */
using System;
using Midas;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNMRTSERBD
{
    [ComVisible(true),
    Guid("7908E828-5FB1-4F20-863F-77518B9CAFB4")]
    public interface IKNMRTSER
    {
        void Set_Appserver(string valueA, string valueB);

        int ProgramLogin(Object p_data_in,
                        out Object p_data_out,
                        out string p_txtError);

        int Generic(Object pDataIN,
                        out Object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);


        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
                                                                    out Object pDataOUT);


        int GenerarRMT(Object pDataIN);

        void AsignaEmpresa(Object pDataIN);

        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);

    }
}
