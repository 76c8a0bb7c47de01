/*
 * Exposes to COM clients a proxy that forwards each call to a WCF service channel held in one
 * field and turns failures into COMException. This covers both the provider-style data calls and
 * the application operations. Set_Appserver must run first, because it stores the endpoint values
 * and opens the channel; ProgramLogin then records the login input. When a call hits a
 * CommunicationException, several methods call InicializaServer, which rebuilds the channel from
 * those stored values and replays the recorded login before sending the call once more. The other
 * methods report the error instead. Dispose closes the channel, or aborts it if it is faulted.
 */
using System;
using Midas;
using System.Runtime.InteropServices;

namespace KNMRTSERBD
{
    [ComVisible(true),
    Guid("A81A70AE-CE1F-4400-9C68-D6995DF3A839"),
    ClassInterface(ClassInterfaceType.AutoDual),
    ProgId("KNMRTSERBD.KNMRTSER")]
    public class KNMRTSER : IKNMRTSER, IAppServer, IDisposable
    {
        /// <summary>
        /// Replaced wholesale by Set_Appserver, including on reconnect. The old channel is aborted
        /// at that point.
        /// </summary>
        ServiceReference.IKNMRTSERWCF com;
        /// <summary>
        /// Last input passed to ProgramLogin. InicializaServer replays it to open a new server
        /// session after a reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the output of the replayed login in InicializaServer; nothing else reads it.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Error text from the replayed login. It becomes the COMException message when that login
        /// returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Endpoint values kept by Set_Appserver so InicializaServer can rebuild the channel with
        /// the same arguments.
        /// </summary>
        string g_valueA;
        string g_valueB;

        /// <summary>
        /// User-facing text saying the idle time was exceeded and asking the user to log in again.
        /// Timeout and some communication errors append it to the exception type name.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region atributos IAppServer

        /// <summary>
        /// A CommunicationException causes one reconnect and one retry. An exception from the retry
        /// is not caught here and reaches COM unwrapped. A timeout is reported without a retry.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                Object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a null
                // variant rather than an empty object.
                if (data == null) { return DBNull.Value;}
                return data;
            }
            catch (System.ServiceModel.FaultException e)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // ahead of the CommunicationException one; otherwise server faults would trigger a
                // reconnect. The server's message is passed on without a type prefix.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // An exception thrown from here or from the retry is not caught by the sibling
                // catch clauses of the same try.
                InicializaServer();
                Object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data == null) { return DBNull.Value; }
                return data;
            }
            catch (System.TimeoutException e)
            {
                // The server may have applied the delta already, so it is not sent again.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                // The type name is joined to the message with no separator, for example
                // "System.InvalidCastException" followed directly by the message text.
                throw new COMException(e.GetType().FullName + e.Message); 
            }
        }

        /// <summary>
        /// Normalises Params into the object array the contract requires. Unlike the other methods,
        /// it retries once after a timeout as well as after a lost connection.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null) { CommandText = ""; }
            // DBNull becomes "", which the else branch then wraps as a one-element array {""}.
            if (Params is DBNull) {Params = "";}
            Object[] data;
            Object data_retorno;
            if (Params is Object[])
            {
                if (Params is DBNull)
                {
                    data = new Object[1];
                    data[0] = Params;
                }
                else
                {
                    // An array is passed through unchanged and keeps its length.
                    data = (Object[])Params;
                }
            }
            else
            {
                // A scalar is wrapped: Params = 5 gives data = {5}.
                data = new Object[1];
                data[0] = Params;
            }
            try
            {
                // After a successful call the caller's Params is set to "", so the array the
                // server returns by ref is not copied back to it.
                data_retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data, ref OwnerData);
                Params = "";
                return  data_retorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                data_retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data, ref OwnerData);
                Params = "";
                return data_retorno;
            }
            catch (System.TimeoutException)
            {
                // Sends the same data array again over the new channel.
                InicializaServer();
                data_retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data, ref OwnerData);
                Params = "";
                return data_retorno;
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message); 
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] data;

            // DBNull is sent as the one-element array {""}.
            if (Data is DBNull)
            {
                data = new Object[1];
                data[0] = "";
            }
            else
            {
                // This cast is outside the try, so a value that is neither DBNull nor an array
                // raises InvalidCastException directly to COM, unwrapped.
                data = (Object[])Data;
            }

            try
            {
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The retry is not guarded, so a second failure reaches COM as the raw WCF
                // exception.
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message); 
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                // Same pattern: a lost connection gives one reconnect and one retry, and a timeout
                // adds the session message.
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message); 
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by ref, so any value the server returns replaces the
                // caller's.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message); 
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is passed through as it is, with no conversion to an array.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message); 
            }
        }

        /// <summary>
        /// No reconnect here: a lost connection is reported with the plain WCF message and no type
        /// prefix.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion
        #region atributos IKNMRTSER

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            
            Object[] data_out;
            // Initialised so the method has a value on every path; each path assigns or returns
            // explicitly.
            int retorno=0 ;

            try
            {
                // Saved before the call, so InicializaServer can replay it even if this attempt
                // fails.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException, which the last catch turns into a
                // COMException carrying only the message.
                retorno = com.ProgramLogin((Object[])p_data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return retorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Connection failures and timeouts do not throw. They return 0 with p_data_out set
                // to a boxed 0 and the error text in p_txtError. InicializaServer treats that 0 as
                // success and goes on to its retry.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.Exception e)
            {
                throw new COMException(e.Message);
            }
       }
    
        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] data;
            Object[] data_out;
            if (pDataIN is DBNull)
            {
                data = new Object[1];
                data[0] = "";
            }
            else
            {
                data = (Object[])pDataIN;
            }
            try
            {
                int retorno;
                retorno = com.Generic(data, out data_out);
                pDataOUT = data_out;
                return retorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // No reconnect for this method: a lost connection is reported with the session
                // message, the same as a timeout.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message); 
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // From here on, the messages put two spaces between the type name and the text.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message); 
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // There is no retry, so a lost connection is reported instead of being resent.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message); 
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                Object[] dataOUT;

                // The cast is inside the try, so a non-array pArrPrograma ends up as a
                // COMException prefixed with InvalidCastException.
                com.BuscarPathProgramaArreglo((Object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOUT);
                pDataOUT = dataOUT;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message); 
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // A non-array input is reported through the final catch as a COMException with the
                // cast exception's type name.
                return com.GenerarRMT((Object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message); 
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The cast is inside the try, so a bad input becomes a COMException; there is no
                // reconnect on failure.
                com.AsignaEmpresa((Object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message); 
            }
        }

        /// <summary>
        /// Only AS_GetRecords retries once after a timeout. This method reports it instead, and
        /// retries once only after a lost connection.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                Object[] dataOUT;
                int nRetorno;
                nRetorno = com.EjecutarSQL((Object[])pDataIN, out dataOUT, out pStError);
                pDataOUT = dataOUT;
                return nRetorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                Object[] dataOUT;
                int nRetorno;
                // Casts pDataIN again and resends it on the new channel, with no further
                // protection.
                nRetorno = com.EjecutarSQL((Object[])pDataIN, out dataOUT, out pStError);
                pDataOUT = dataOUT;
                return nRetorno;
            }
            catch (System.TimeoutException e)
            {
                // The server may have run the statement already, so it is not sent again.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion
        /// <summary>
        /// Both Set_Appserver and ProgramLogin must have been called earlier, because this method
        /// reuses their stored arguments. The contract requires a session, so a new channel also
        /// means a new server session, which is why the login is replayed before the retry.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_valueA, g_valueB);

            // ProgramLogin overwrites g_data_in with the same value. A failed replay caused by a
            // lost connection returns 0 and does not stop the retry.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // Only a login result of 1 aborts the reconnect. The server's error text becomes
                // the message, and the caller's original request is not retried.
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            // Stored before the channel is built, so a later reconnect reuses the same values even
            // if this construction throws.
            g_valueA = valueA;
            g_valueB = valueB;

            // Abort rather than Close, because Close on a faulted channel throws, and the old
            // channel is often faulted when this runs during a reconnect.
            if (com != null) { ((System.ServiceModel.IClientChannel)com).Abort(); }
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNMRTSERWCF>(valueA, valueB).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted because Close would throw; a healthy one is closed
                // so the server session ends normally.
                if (((System.ServiceModel.IClientChannel)this.com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)this.com).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)this.com).Close();
                }
            }
        }
   }
}
