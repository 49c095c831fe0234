/*
 * Exposes a WCF session service to COM clients. Each IKPePares and IAppServer method converts COM
 * variants into the object[] shapes the service contract expects, forwards the call through the
 * shared channel in com, and turns service errors into COMException. Set_Appserver must run first
 * to build the channel and record the server and port, and ProgramLogin records its input, because
 * InicializaServer replays both to rebuild the channel and log in again. Several methods use that
 * reconnect on a CommunicationException or TimeoutException and retry the call once. The others
 * report the error, often with the inactivity message. Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using Midas;

namespace KPeParesBD
{
    /// <summary>
    /// AutoDual generates a dual class interface, so COM callers that create the object by ProgId
    /// can reach every public member, including the IAppServer methods, not only those of
    /// IKPePares.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("F4B7A016-9753-47F4-A290-D952675CCCE4")]
    [ProgId("KPeParesBD.KPePares")]
    public class KPePares : IKPePares, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Session channel shared by every call. It stays null until Set_Appserver runs and is
        /// replaced on each reconnect done by InicializaServer.
        /// </summary>
        private ServiceReference.IKPeParesWCF com;
        /// <summary>
        /// Retries once after reconnecting, on both CommunicationException and TimeoutException.
        /// The retry runs inside the catch block, so if it fails too, that exception leaves the
        /// method as it is rather than as COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object Resultado;
            try
            {
                Resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null service result is returned as DBNull.Value, so the COM caller receives a
                // null variant rather than a null reference.
                if (Resultado == null)
                    return System.DBNull.Value;
                else
                    return Resultado;
            }
            catch (FaultException mifaul)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // ahead of the CommunicationException one. Otherwise a fault reported by the
                // service would trigger a reconnect and a retry.
                throw new COMException(mifaul.Message);
            }
            catch (CommunicationException e)
            {
                this.InicializaServer();
                Resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Resultado == null)
                    return System.DBNull.Value;
                else
                    return Resultado;
            }
            catch (TimeoutException e)
            {
                this.InicializaServer();
                Resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Resultado == null)
                    return System.DBNull.Value;
                else
                    return Resultado;
            }
            catch (Exception g)
            {
                throw new COMException(g.GetType().FullName + g.Message);
            }
        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] parametros;
            object Resultado;
            // Inputs are normalized before the try. A null CommandText becomes an empty string,
            // and Params is sent as is when it is already an object[], or else wrapped in a
            // one-element array.
            if (CommandText == null)
                CommandText = "";
            // A DBNull is first turned into an empty string, so it is wrapped below and sent as
            // [""].
            if (Params is System.DBNull)
                Params = "";
            // Any value other than an object[] is wrapped. For example, 5 is sent as [5].
            if ((Params is object[]) && !(Params is System.DBNull))
                parametros = (object[])Params;
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }
            try
            {
                Resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // Params is reset to an empty string on return, so what the service writes back
                // into parametros does not reach the COM caller. RecsOut and OwnerData are passed
                // back.
                Params = "";
                return Resultado;
            }
            catch (FaultException mifaul)
            {
                throw new COMException(mifaul.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                Resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return Resultado;
            }
            catch (TimeoutException e)
            {
                this.InicializaServer();
                Resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return Resultado;
            }
            catch (Exception g)
            {
                throw new COMException(g.GetType().FullName + g.Message);
            }
        }
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parametros;
            // Data must be DBNull or an object[]. The cast runs before the try, so any other value
            // raises InvalidCastException and not COMException. DBNull is sent as [""].
            if (!(Data is System.DBNull))
                parametros = (object[])Data;
            else
            {
                parametros = new object[1];
                parametros[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException mifaul)
            {
                throw new COMException(mifaul.Message);
            }
            catch (CommunicationException e)
            {
                // Rebuilds the channel, logs in again with the stored data, and repeats the call
                // once with the same arguments.
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (TimeoutException e)
            {
                // Unlike a communication failure, a timeout here is not retried. The caller gets
                // the exception type name followed by the inactivity message.
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception g)
            {
                throw new COMException(g.GetType().FullName + g.Message);
            }
        }
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException mifaul)
            {
                throw new COMException(mifaul.Message);
            }
            catch (CommunicationException e)
            {
                // A broken channel is rebuilt with the stored server, port and login data before
                // the single retry.
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception g)
            {
                throw new COMException(g.GetType().FullName + g.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData goes to the service by reference and comes back with whatever the
                // service sets.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException mifaul)
            {
                throw new COMException(mifaul.Message);
            }
            catch (CommunicationException e)
            {
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception g)
            {
                throw new COMException(g.GetType().FullName + g.Message);
            }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row and RequestType are forwarded unchanged. Only the communication failure path
                // reconnects.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException mifaul)
            {
                throw new COMException(mifaul.Message);
            }
            catch (CommunicationException e)
            {
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception g)
            {
                throw new COMException(g.GetType().FullName + g.Message);
            }
        }
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Params and OwnerData are passed by reference straight to the service, with no
                // normalization, unlike in AS_GetRecords.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException mifaul)
            {
                throw new COMException(mifaul.Message);
            }
            catch (CommunicationException e)
            {
                // AS_Execute never reconnects. A communication failure is reported with only its
                // message, without the type name.
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception g)
            {
                throw new COMException(g.GetType().FullName + g.Message);
            }
        }
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast so InicializaServer can replay the same login later. The
                // value is kept even when the cast or the call below fails.
                g_data_in = p_data_in;
                // p_data_in must be an object[]. Any other value raises InvalidCastException,
                // which the last handler returns as a COMException carrying only the message.
                object[] mis_params = (object[])p_data_in;
                object[] params_out;
                int intResp = com.ProgramLogin(mis_params, out params_out, out p_txtError);
                p_data_out = params_out;
                return intResp;
            }
            catch (FaultException mifaul)
            {
                throw new COMException(mifaul.Message);
            }
            catch (CommunicationException e)
            {
                // Communication and timeout failures do not throw. The caller gets 0, the error
                // text in p_txtError and 0 in p_data_out. InicializaServer treats only 1 as
                // failure, so this path does not make it throw.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception g)
            {
                throw new COMException(g.Message);
            }

        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] variables;
            // DBNull input is sent as [""]. Any other value must be an object[], and this cast
            // runs outside the try.
            if (pDataIN is System.DBNull)
            {
                variables = new object[1];
                variables[0] = "";
            }
            else
                variables = (object[])pDataIN;
            try
            {
                object[] return_value;
                int retorno = com.Generic(variables, out return_value);
                pDataOUT = return_value;
                return retorno;
            }
            catch (FaultException mifaul)
            {
                throw new COMException(mifaul.Message);
            }
            catch (CommunicationException e)
            {
                // No reconnect here. Both communication and timeout failures are reported as the
                // exception type name plus the inactivity message.
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception g)
            {
                throw new COMException(g.GetType().FullName + g.Message);
            }
        }
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // The server's date and time is returned as the service reports it.
                return com.BuscarFechaServidor();
            }
            catch (FaultException mifaul)
            {
                throw new COMException(mifaul.Message);
            }
            catch (CommunicationException e)
            {
                // In this method and those below it, messages put two spaces between the exception
                // type name and the text.
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception g)
            {
                throw new COMException(g.GetType().FullName + "  " + g.Message);
            }

        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // The program code is forwarded unchanged, and nothing is returned.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException mifaul)
            {
                throw new COMException(mifaul.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception g)
            {
                throw new COMException(g.GetType().FullName + "  " + g.Message);
            }

        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {
                // pArrPrograma must be an object[]. A failed cast is caught by the last handler
                // and reported with its type name.
                object[] arrprograma = (object[])pArrPrograma;
                object[] output;
                com.BuscarPathProgramaArreglo(arrprograma, pStParams, pStTipUsua, pStCodUsua, out output);
                // The service's output array is handed back as the COM out variant.
                pDataOUT = output;
            }

            catch (FaultException mifaul)
            {
                throw new COMException(mifaul.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception g)
            {
                throw new COMException(g.GetType().FullName + "  " + g.Message);
            }

        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arrprograma = (object[])pDataIN;
                // The service's integer result is returned unchanged and is not interpreted here.
                int salio = com.GenerarRMT(arrprograma);
                return salio;
            }
            catch (FaultException mifaul)
            {
                throw new COMException(mifaul.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception g)
            {
                throw new COMException(g.GetType().FullName + "  " + g.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same cast-and-forward pattern as above. Nothing is returned to the caller.
                object[] arrprograma = (object[])pDataIN;
                com.AsignaEmpresa(arrprograma);
            }
            catch (FaultException mifaul)
            {
                throw new COMException(mifaul.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception g)
            {
                throw new COMException(g.GetType().FullName + "  " + g.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] variables;
            try
            {
                // pDataIN must be an object[]. The service result code, its output array and its
                // error text are passed back unchanged.
                variables = (object[])pDataIN;
                object[] myobj;
                int intSalio = com.EjecutarSQL(variables, out myobj, out pStError);
                pDataOUT = myobj;
                return intSalio;
            }
            catch (FaultException mifaul)
            {
                throw new COMException(mifaul.Message);
            }
            catch (CommunicationException e)
            {
                // Rebuilds the channel and logs in again, then recasts the input and repeats the
                // call once. An error in that retry escapes as its original exception type.
                this.InicializaServer();
                variables = (object[])pDataIN;
                object[] myobj;
                int intSalio = com.EjecutarSQL(variables, out myobj, out pStError);
                pDataOUT = myobj;
                return intSalio;
            }
            catch (TimeoutException e)
            {
                this.InicializaServer();
                variables = (object[])pDataIN;
                object[] myobj;
                int intSalio = com.EjecutarSQL(variables, out myobj, out pStError);
                pDataOUT = myobj;
                return intSalio;
            }
            catch (Exception g)
            {
                throw new COMException(g.GetType().FullName + "  " + g.Message);
            }
        }


        /// <summary>
        /// Login state kept for InicializaServer. Every ProgramLogin call writes g_data_in, while
        /// g_data_out receives the replayed login's output.
        /// </summary>
        private object g_data_in, g_data_out;
        /// <summary>
        /// Error text returned by the replayed login. InicializaServer throws it when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Server and port last passed to Set_Appserver, reused when reconnecting.
        /// </summary>
        private string g_servidor;
        private string g_puerto;

        /// <summary>
        /// User-facing Spanish text saying the inactivity time was exceeded and asking the user to
        /// sign in again. It is appended to exception type names on timeouts and on some
        /// communication failures.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Leaves com null. Set_Appserver must be called before any service method, or the call
        /// raises a NullReferenceException, which the handlers wrap as COMException.
        /// </summary>
        public KPePares()
        {
        }
        /// <summary>
        /// Rebuilds the channel from the stored server and port, then replays the stored login
        /// through ProgramLogin. Only a login result of 1 throws, carrying the text the service
        /// returned. A communication or timeout error during the replay returns 0, so it does not
        /// throw here.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }
        public void Set_Appserver(string servidor, string puerto)
        {
            // Both values are saved so InicializaServer can build the same endpoint again.
            g_servidor = servidor;
            g_puerto = puerto;
            // Each call builds a new channel through ServiceWrapper and stores it in com,
            // replacing whatever channel was there.
            this.com = new ServiceWrapper<ServiceReference.IKPeParesWCF>(servidor, puerto).Channel;
        }
        void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        public void Dispose()
        {
            // Does nothing when Set_Appserver was never called.
            if (com != null)
            {
                // A faulted channel is aborted, because Close on a faulted WCF channel throws. Any
                // other state is closed normally. The cast requires the channel object to
                // implement IClientChannel.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                    ((IClientChannel)com).Close();
            }
           
        }
    }
}
