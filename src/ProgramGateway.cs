using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using ProgramGateway.ServiceReference;
using KactusDiscovery;

namespace ProgramGateway
{
    /// <summary>
    /// Exposed to COM under a fixed GUID. Changing the GUID or the order of members breaks clients
    /// that were built against the registered interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("1F87C4E2-2330-4C84-A547-F904C13890B6")]
    public interface IProgramGateway
    {
        void Set_Appserver(String host, String port);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(String pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError);

    }

    /// <summary>
    /// The fixed GUID and ProgId are how the desktop application creates this object through COM.
    /// Changing them requires registering the component again.
    /// </summary>
    [ComVisible(true)]
    [Guid("7B3121E8-6B40-45C8-B709-E52091E388A4")]
    [ProgId("KBpPrGarBD.KBpPrGar")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ProgramGatewayClient : IProgramGateway, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// This stays null until Set_Appserver runs. A call made before that throws
        /// NullReferenceException inside the try, and the general handler returns it as a
        /// COMException.
        /// </summary>
        IKBpPrGarWCF com;
        /// <summary>
        /// This user-facing text replaces the exception message on timeouts and on some
        /// communication failures. It follows the exception type name.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        object g_data_in;
        object g_data_out;
        string g_txtError;

        String g_host;
        String g_port;

        public ProgramGatewayClient()
        {

        }
        /// <summary>
        /// Builds the channel again from the last endpoint values and repeats the last sign-in with
        /// its stored input, so the retried call runs in a new session. Calls that need a session
        /// cannot run on the new channel without this sign-in. A login result of 1 is raised as a
        /// COMException that carries the login's error text.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_txtError) == 1)
            {
                throw new COMException(g_txtError);
            }
        }
        /// <summary>
        /// The values are kept so that InicializaServer can reconnect to the same endpoint after a
        /// dropped session. The previous channel, often faulted, is aborted to release it.
        /// </summary>
        public void Set_Appserver(String host, String port)
        {
            g_host = host;
            g_port = port;

            if (com != null)
            {
                ((ICommunicationObject)com).Abort();
            }
            com = new ServiceWrapper<IKBpPrGarWCF>(host, port).Channel;
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        #region " Midas.IAppServer Members "
        public object AS_ApplyUpdates(String ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller gets a null variant
                // instead of an empty one.
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (FaultException fe)
            {
                // Faults raised by the server are passed on with the server's message and are not
                // retried.
                throw (new COMException(fe.Message));
            }
            catch (CommunicationException)
            {
                // The channel dropped or the session was lost, so this reconnects, signs in again
                // and retries once. If the retry fails, the exception escapes this catch block,
                // and the handlers below do not catch it.
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (TimeoutException)
            {
                // A timeout is handled like a dropped channel: reconnect, sign in again, retry
                // once.
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                // The type name and the message are joined with no separator between them.
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }
        public object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null) CommandText = "";
            // DBNull becomes "" and is then wrapped below, because the contract only accepts
            // object[].
            if (Params is DBNull) Params = "";
            object[] p;
            // An array is passed through unchanged. A single value such as 5 is sent as { 5 }, and
            // DBNull is sent as { "" }.
            if (Params is object[])
            {
                p = (object[])Params;
            }
            else
            {
                p = new object[1];
                p[0] = Params;
            }

            object result;
            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                // Params is reset to "" after the call instead of receiving the array the server
                // returns.
                Params = "";
                return result;
            }
            catch (FaultException fe)
            {
                throw (new COMException(fe.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }
        public object AS_DataRequest(String ProviderName, object Data)
        {
            object[] p;
            // Any value other than DBNull must already be object[]. This cast runs outside the
            // try, so an InvalidCastException reaches the caller unwrapped.
            if (!(Data is DBNull))
            {
                p = (object[])Data;
            }
            else
            {
                // DBNull is sent as the one-element array { "" }.
                p = new object[1];
                p[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, p);
            }
            catch (FaultException fe)
            {
                throw (new COMException(fe.Message));
            }
            catch (CommunicationException)
            {
                // A lost session is retried once after reconnecting and signing in again.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, p);
            }
            catch (TimeoutException toe)
            {
                // Timeouts are not retried here. The caller gets the inactivity message.
                throw (new COMException(toe.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fe)
            {
                throw (new COMException(fe.Message));
            }
            catch (CommunicationException)
            {
                // A lost session is retried once after reconnecting and signing in again.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException toe)
            {
                throw (new COMException(toe.GetType().FullName + Message));
            }

            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }
        public object AS_GetParams(String ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw (new COMException(fe.Message));
            }
            catch (CommunicationException)
            {
                // A lost session is retried once after reconnecting and signing in again.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException toe)
            {

                throw (new COMException(toe.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }
        public object AS_RowRequest(String ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw (new COMException(fe.Message));
            }
            catch (CommunicationException)
            {
                // A lost session is retried once after reconnecting and signing in again.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException toe)
            {
                throw (new COMException(toe.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }
        public void AS_Execute(String ProviderName, String CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw (new COMException(fe.Message));
            }
            catch (CommunicationException ce)
            {
                // This call is never retried. A communication failure goes to the caller with its
                // own message.
                throw (new COMException(ce.Message));
            }
            catch (TimeoutException toe)
            {
                throw (new COMException(toe.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }
        #endregion

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)

        {
            try
            {
                // The input is stored before the call, so that InicializaServer can repeat this
                // same sign-in later.
                g_data_in = p_data_in;

                // An input that is not an array fails this cast inside the try and comes back as a
                // COMException.
                object[] l_p_data = (object[])p_data_in;
                object[] l_p_data_out;
                int result = com.ProgramLogin(l_p_data, out l_p_data_out, out p_txtError);
                p_data_out = l_p_data_out;
                return result;
            }
            catch (FaultException fe)
            {
                throw (new COMException(fe.Message));
            }
            catch (CommunicationException ce)
            {
                // Communication failures and timeouts do not throw here. They return 1, as a refused
                // sign-in does, with 0 as the output and the exception text as the error.
                p_data_out = 0;
                p_txtError = ce.Message;
                return 1;
            }
            catch (TimeoutException toe)
            {
                p_data_out = 0;
                p_txtError = toe.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.Message));
            }
        }
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] p;
            // DBNull is sent as { "" }, because the contract requires an array.
            if (pDataIN is DBNull)
            {
                p = new object[1];
                p[0] = "";
            }
            else
            {
                // Any other input must be object[]. This cast runs outside the try.
                p = (object[])pDataIN;
            }
            try
            {
                object[] dataOut;
                int result = com.Generic(p, out dataOut);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException fe)
            {
                throw (new COMException(fe.Message));
            }
            catch (CommunicationException ce)
            {
                // Generic does not reconnect. The caller gets the inactivity message.
                throw (new COMException(ce.GetType().FullName + Message));
            }
            catch (TimeoutException toe)
            {
                throw (new COMException(toe.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + ex.Message));
            }
        }
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException commEx)
            {
                // These operations do not reconnect. Communication failures and timeouts are
                // reported with the inactivity message, separated from the type name by two
                // spaces.
                throw new COMException(commEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException toe)
            {
                throw (new COMException(toe.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }
        }
        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fe)
            {
                throw (new COMException(fe.Message));
            }
            catch (CommunicationException ce)
            {
                throw (new COMException(ce.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException toe)
            {
                throw (new COMException(toe.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT)
        {
            try
            {
                // Inside the try, an input that is not an array comes back as a COMException.
                object[] p = (object[])pArrPrograma;
                object[] dataOut;
                com.BuscarPathProgramaArreglo(p, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            }
            catch (FaultException fe)
            {
                throw (new COMException(fe.Message));
            }
            catch (CommunicationException ce)
            {
                throw (new COMException(ce.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException toe)
            {
                throw (new COMException(toe.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }

        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] p = (object[])pDataIN;
                return com.GenerarRMT(p);
            }
            catch (FaultException fe)
            {
                throw (new COMException(fe.Message));
            }
            catch (CommunicationException ce)
            {
                throw (new COMException(ce.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException toe)
            {
                throw (new COMException(toe.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] p = (object[])pDataIN;
                com.AsignaEmpresa(p);
            }
            catch (FaultException fe)
            {
                throw (new COMException(fe.Message));
            }
            catch (CommunicationException ce)
            {
                throw (new COMException(ce.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException toe)
            {
                throw (new COMException(toe.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }
        }
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError)
        {
            object[] dataIn;
            object[] dataOut;
            int result;
            try
            {
                // This is the only non-provider call here that reconnects and retries after a
                // dropped session or a timeout.
                dataIn = (object[])pDataIN;
                result = com.EjecutarSQL(dataIn, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException fe)
            {
                throw (new COMException(fe.Message));
            }
            catch (CommunicationException)
            {
                // Reconnect and sign in again, then cast the input again and retry once. If the
                // retry fails, the exception escapes this block without being wrapped.
                InicializaServer();
                dataIn = (object[])pDataIN;
                result = com.EjecutarSQL(dataIn, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (TimeoutException)
            {
                // A timeout gets the same single retry after signing in again.
                InicializaServer();
                dataIn = (object[])pDataIN;
                result = com.EjecutarSQL(dataIn, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (Exception ex)
            {
                throw (new COMException(ex.GetType().FullName + "  " + ex.Message));
            }
        }

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel cannot be closed cleanly, because Close throws in that state.
                // Abort releases it instead.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((ICommunicationObject)com).Close();
                }
            }
        }
    }
}
