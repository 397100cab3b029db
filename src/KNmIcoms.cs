/*
 * Lets COM clients reach a sessionful WCF service: each method forwards its call to one channel
 * proxy and turns WCF failures into COMException. COM variants are reshaped on the way, with
 * DBNull and single values wrapped into the object arrays the contract requires. Set_Appserver
 * must run first to build the channel and remember the endpoint, and ProgramLogin remembers its
 * payload. InicializaServer replays both to rebuild the session after a failure. AS_ApplyUpdates,
 * AS_GetRecords, AS_DataRequest, AS_GetProviderNames, AS_GetParams, AS_RowRequest and EjecutarSQL
 * re-login and resend once after a connection loss, AS_GetRecords also after a timeout, and the
 * rest only wrap the error.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.InteropServices;
using KNmIcomsBD.ServiceReference;

namespace KNmIcomsBD
{
    /// <summary>
    /// Registered for COM under a fixed class GUID and ProgId; AutoDual also gives COM clients a
    /// dual interface over the class's own public methods, so the Midas.IAppServer methods can be
    /// bound early as well as late.
    /// </summary>
    [ComVisible(true)]
    [Guid("3EF84B31-5D6F-40D8-954A-CB897E6D12F4")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmIcomsBD.KNmIcoms")]
    public class KNmIcoms : IKNmIcoms, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs; a forwarding call made before then throws a
        /// NullReferenceException inside its try, which the general catch turns into a
        /// COMException.
        /// </summary>
        private ServiceReference.IKNmIcomsWCF com;
        /// <summary>
        /// Appended to the exception's full type name when a call times out, or when a member that
        /// does not retry loses its connection; some members put two spaces between the two parts
        /// and some none.
        /// </summary>
        string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Login payload captured by ProgramLogin and replayed by InicializaServer; g_data_out and
        /// g_Txterror only receive that replayed login's outputs, and g_Txterror becomes the
        /// COMException message when the replay returns 1.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint kept by Set_Appserver so InicializaServer can open a new channel without the
        /// caller passing it again.
        /// </summary>
        string g_host;
        string g_port;

        public KNmIcoms()
        {
        }

        /// <summary>
        /// Needs Set_Appserver and ProgramLogin to have run once, because it reuses their stored
        /// values. Only a login result of 1 throws; when the replayed login itself hits a
        /// connection loss or timeout, ProgramLogin returns 0, so this returns normally and the
        /// caller goes on with the new channel.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_host, g_port);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        
        //Midas.IAppServer Members
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch has to stay first;
            // otherwise a fault raised by the service would trigger a re-login and resend instead
            // of reaching the caller with the service's message.
            try
            {   
                // A null result becomes DBNull.Value, which COM interop hands over as a variant
                // Null rather than Empty.
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;                
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // The resend sits outside any try, so if it fails too, its WCF exception reaches
                // the caller unwrapped; the other retrying members behave the same way.
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value; 
            }
            catch (System.TimeoutException e)
            {
                // The server may have applied the delta already, so it is not sent again.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception exception)
            {
                // Catches everything not caught above, including the null-channel case; the
                // message is the full type name joined directly to the exception's message.
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Before forwarding, a null CommandText becomes "" and Params is always sent as an
        /// object[]. A DBNull turns into [""], a single value such as 5 turns into [5], and an
        /// array goes through as is. After each successful call the caller's Params is set to "",
        /// so nothing the service writes back into NewArrayParams reaches the caller.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {   
            if (CommandText == null)
                CommandText = "";

            if (Params == DBNull.Value)
                Params = "";

            object[] NewArrayParams;
            if ( (Params is object[]) && (Params != DBNull.Value) )
                 NewArrayParams = (object[])Params;
            else
            { 
                NewArrayParams = new object[1];
                NewArrayParams[0] = Params; 
            } 
              
       
            try
            {   
                object result;
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref NewArrayParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {   
                InicializaServer();
                object resultEx = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref NewArrayParams, ref OwnerData);
                Params = "";
                return resultEx;
            }
            catch (System.TimeoutException e)
            {
                // Unlike AS_ApplyUpdates, a timeout here gets the same re-login and single resend
                // as a connection loss.
                InicializaServer();
                object resultEx = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref NewArrayParams, ref OwnerData);
                Params = "";
                return resultEx;
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Data must be an object[] or DBNull, and the cast runs before the try, so any other value
        /// escapes as an InvalidCastException rather than a COMException. DBNull is sent as [""],
        /// and a null Data passes the check and goes out as null.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] NewArrayParams;
            if (Data != DBNull.Value)
                NewArrayParams = (object[])Data;
            else
            {   
                NewArrayParams = new object[1];
                NewArrayParams[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, NewArrayParams);
            }
            catch (System.ServiceModel.FaultException exception)
            {   
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            { 
                InicializaServer();
                return com.AS_DataRequest(ProviderName, NewArrayParams);
            }
            catch (System.TimeoutException exception)
            {
                // A timeout is reported without re-login, so the next call still uses the same
                // channel.
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Same handling as AS_DataRequest: a service fault is passed on with its message, a
        /// connection loss gets a re-login and one resend, and a timeout becomes a COMException
        /// with no reconnect.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException exception)
            {   
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {   
                InicializaServer();                
                return com.AS_GetProviderNames();                
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + InactivityMessage);
            }
            catch (System.Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// OwnerData travels by reference to the service and back; on a connection loss the resend
        /// sends whatever value the caller passed in.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {   
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Row goes to the service untouched, with no array wrapping, unlike Data in
        /// AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {

            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Never reconnects: a connection loss becomes a COMException carrying only the WCF
        /// message, and a timeout the type name plus InactivityMessage, so the caller has to
        /// re-login before a later call can succeed.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }
        //-----------------------------   
        public void Set_Appserver(string host, string port)
        {
            // Stored before the channel is built, so InicializaServer later reconnects to this
            // same endpoint.
            g_host = host;
            g_port = port;

            // The wrapper is built before the old channel is aborted, so if construction throws,
            // com still holds the previous proxy; the abort assumes the proxy implements
            // IClientChannel.
            KactusDiscovery.ServiceWrapper<ServiceReference.IKNmIcomsWCF> appserver = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmIcomsWCF>(host, port);
            // The channel being replaced, often faulted, is aborted so its connection is released.
            if (com != null)
                ((System.ServiceModel.IClientChannel)com).Abort();
            // The contract requires a session, so the new channel starts without a login;
            // ProgramLogin has to follow, as it does in InicializaServer.
            com = appserver.Channel;
        }

        /// <summary>
        /// Returns the service's result, output array and error text. A fault or unexpected error
        /// is thrown as a COMException, but a connection loss or timeout comes back as 0, with
        /// p_data_out set to a boxed 0 and p_txtError holding the exception message; only
        /// p_txtError tells these apart.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast, so a non-array payload is still kept for InicializaServer
                // even though this call then fails with a COMException.
                g_data_in = p_data_in;
                object[] NewArrayParams = (object[])p_data_in;
                object[] NewArrayParams2;
                int result;
                result = com.ProgramLogin(NewArrayParams, out NewArrayParams2, out p_txtError);
                p_data_out = NewArrayParams2;
                return result;
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                p_data_out = 0;
                p_txtError = exception.Message;
                return 0;
            }
            catch (System.TimeoutException exception)
            {
                p_data_out = 0;
                p_txtError = exception.Message;
                return 0;
            }
            catch (System.Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
        }

        /// <summary>
        /// DBNull is sent as [""]; any other value must be an object[], and that cast runs before
        /// the try. Neither a connection loss nor a timeout is retried: both become the type name
        /// followed directly by InactivityMessage.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] NewArrayParams;
            if (pDataIN == DBNull.Value)
            {
                NewArrayParams = new object[1];
                NewArrayParams[0] = "";
            }
            else
                NewArrayParams = (object[])pDataIN;
            try
            {
                object[] NewArrayParams2;
                int result;
                result = com.Generic(NewArrayParams, out NewArrayParams2);
                pDataOUT = NewArrayParams2;
                return result;
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// The service's DateTime is returned unchanged; failures are wrapped with two spaces
        /// between type name and text, and nothing reconnects.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {

                return com.BuscarFechaServidor();

            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }
        #region IKNmIcoms Members

        /// <summary>
        /// Same wrapping as BuscarFechaServidor; the program code goes to the service as given,
        /// null included.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {

                com.ActualizarSalidas(pStCodProg);

            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// Here the cast is inside the try, so a non-array pArrPrograma surfaces as a COMException
        /// reading "System.InvalidCastException" plus two spaces and the cast's message.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] NewArrayParams = (object[])pArrPrograma;
                object[] NewArrayParams2;
                com.BuscarPathProgramaArreglo(NewArrayParams, pStParams, pStTipUsua, pStCodUsua, out NewArrayParams2);
                pDataOUT = NewArrayParams2;

            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer unchanged; a lost connection is not retried, so the caller
        /// has to log in again.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] NewArrayParams = (object[])pDataIN;
                return com.GenerarRMT(NewArrayParams);
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// Same pattern as GenerarRMT, but without a result; the call completes only when the
        /// service returns normally.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {

                object[] NewArrayParams = (object[])pDataIN;
                com.AsignaEmpresa(NewArrayParams);

            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// This is the only IKNmIcoms member that logs in again after a connection loss or timeout.
        /// It retries after a connection loss only.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] NewArrayParams = (object[])pDataIN;
                object[] NewArrayParams2;
                int result;

                result = com.EjecutarSQL(NewArrayParams, out NewArrayParams2, out pStError);
                pDataOUT = NewArrayParams2;
                return result;
            }
            catch (System.ServiceModel.FaultException exception)
            {   
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException e) 
            {
                InicializaServer();
                // The cast is repeated because the try block's locals are out of scope here; a
                // non-array pDataIN never gets this far, since the first cast would already have
                // failed inside the try and been wrapped by the general catch.
                object[] NewArrayParams = (object[])pDataIN;
                object[] NewArrayParams2;
                int resultEx;

                // A second failure is not caught, so it reaches the caller as the raw WCF
                // exception.
                resultEx = com.EjecutarSQL(NewArrayParams, out NewArrayParams2, out pStError);
                pDataOUT = NewArrayParams2;
                return resultEx;
            }
            catch (System.TimeoutException e)
            {
                // The server may have run the statement already, so it is not sent again.
                InicializaServer();
                // If the re-login returns 1, InicializaServer's COMException with the login error
                // is what the caller sees instead of this one.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }
        #endregion

        #region IDisposable Members

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Close on a faulted WCF channel throws, so a faulted proxy is aborted instead; a null com
        /// makes this a no-op, and com is not cleared afterwards.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((System.ServiceModel.IClientChannel)com).Abort();
                else
                    ((System.ServiceModel.IClientChannel)com).Close();
            }
        }

        #endregion
    }
}
