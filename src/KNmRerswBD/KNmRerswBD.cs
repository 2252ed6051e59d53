/*
 * Exposes a WCF service client to COM callers. Each public method converts the COM-style object
 * arguments into the arrays the service contract expects, forwards the call over the channel held
 * in com, and turns service errors into COMException. Set_Appserver must run first to create the
 * channel, and ProgramLogin should follow, because they store the host, port and login data that
 * InicializaServer reuses to rebuild the channel and log in again. Some methods respond to a lost
 * connection or a timeout by reconnecting once and repeating the call; the others report a fixed
 * message that asks the user to log in again. Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using KNmRerswBD.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmRerswBD
{
    /// <summary>
    /// Registered for COM with a dual class interface and a fixed ProgId. Each instance owns one
    /// channel, which all of its calls share.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual),
    Guid("F1D34217-2E6A-490F-88B5-FDE6E324F0DE"),
    ProgId("KNmRerswBD.KNmRersw")]
    public class KNmRersw : IKNmRersw, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel created by Set_Appserver and null until then. A call made earlier fails on the
        /// null reference, and where that call sits inside a try, the catch-all handler wraps the
        /// failure as a COMException.
        /// </summary>
        IAppService com;
        /// <summary>
        /// Input, output and error text from the last ProgramLogin, kept so that InicializaServer
        /// can repeat the same login after a reconnect.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Connection target saved by Set_Appserver, so that InicializaServer can rebuild the
        /// channel later.
        /// </summary>
        string g_host;
        string g_port;
        /// <summary>
        /// Fixed text that follows the exception type name when a call is abandoned after a timeout
        /// or a lost connection instead of being retried.
        /// </summary>
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public KNmRersw()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the saved host and port and repeats the last login. If the
        /// login returns 1, this throws with the saved error text, so the caller's repeated call
        /// never runs.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // Example: if the new channel still cannot reach the server, ProgramLogin catches the
            // CommunicationException and returns 1 with its message, and that message is thrown
            // here as a COMException.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        #region IKNmRersw Miembros

        /// <summary>
        /// Stores host and port before building the channel, so that a later reconnect targets the
        /// same server.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            com = new ServiceWrapper<IAppService>(host, port).Channel;
        }

        #region IAppServer Miembros

        /// <summary>
        /// Forwards the update delta. A lost connection or a timeout leads to one reconnect and one
        /// repeat of the call.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null service result is returned as DBNull.Value, so the COM caller receives a
                // database null rather than an empty reference.
                if (obj == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return obj;
                }
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // ahead of the next one. If it were moved below, a fault sent back by the service
                // would trigger a reconnect and a repeated call.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and logs in again, then repeats the call once outside any try. A
                // second failure therefore reaches the caller as the raw exception, not as a
                // COMException.
                InicializaServer();
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (obj == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return obj;
                }

            }
            catch (TimeoutException)
            {
                InicializaServer();
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (obj == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return obj;
                }
            }
            catch (Exception e)
            {
                // Any other exception is reported as its full type name followed directly by its
                // message, with no separator between them.
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// Normalises the COM arguments first, because the contract takes Params as an object array
        /// and CommandText as a string.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A database null becomes an empty string, which the next step wraps into a
            // one-element array.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] p;

            // An array is passed through unchanged, and any other value is wrapped. For example,
            // DBNull gives {""} and 5 gives {5}.
            if (Params is object[] && !(Params is DBNull))
            {
                p = ((object[])Params);
            }
            else
            {
                p = new object[1];
                p[0] = Params;
            }

            try
            {
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                // After each successful call the caller's Params is set to an empty string. The
                // array in p, which the service may have changed, is not handed back.
                Params = "";
                return obj;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the call once with the same normalised array. Unlike in
                // AS_DataRequest, a timeout is also retried here.
                InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] o;
            // DBNull becomes a one-element array holding an empty string. Any other value must
            // already be an object array, and because the cast sits outside the try, a cast
            // failure reaches the caller unwrapped.
            if (Data is DBNull)
            {
                o = new object[1];
                o[0] = "";
            }
            else
            {
                o = ((object[])Data);
            }
            try
            {
                return com.AS_DataRequest(ProviderName, o);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only a lost connection is retried; a timeout is reported with the fixed message
                // instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, o);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Faults are rethrown with their own message, a lost connection leads to one reconnect and
        /// one retry, and a timeout becomes the fixed message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Uses the same error handling as AS_GetProviderNames. OwnerData is passed by reference in
        /// both attempts.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Passes Row and OwnerData to the service as given and handles errors as
        /// AS_GetProviderNames does.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never retries. A lost connection is rethrown with its own message, and a timeout with
        /// the fixed message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        #region IKNmRersw Miembros

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the service call so that InicializaServer can repeat
                // this login. It stays saved even if the call then fails.
                g_data_in = p_data_in;
                // The input must be an object array. Any other type fails this cast and ends in
                // the final handler as a COMException.
                object[] o = ((object[])p_data_in);
                object[] objOut;
                int i = com.ProgramLogin(o, out objOut, out p_txtError);
                p_data_out = objOut;
                return i;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Connection problems are reported through the return value rather than an
                // exception: 1, with the message in p_txtError and a boxed 0 in p_data_out.
                // InicializaServer checks for exactly this result.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }

            catch (Exception e)
            {
                // Unlike the other methods, this message leaves out the exception type name.
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] o;
            // A database null is sent as {""}. Any other value must be an object array, and this
            // cast runs outside the try.
            if (pDataIN is DBNull)
            {
                o = new object[1];
                o[0] = "";
            }
            else
            {
                o = ((object[])pDataIN);
            }
            try
            {
                object[] objOut;
                int i = com.Generic(o, out objOut);
                pDataOUT = objOut;
                return i;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException e)
            {
                // No retry: a lost connection and a timeout both produce the exception type name
                // followed by the fixed message.
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // Here and in the methods below, two spaces separate the type name from the
                // message, unlike in the AS_ calls.
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #region IDisposable Miembros

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #endregion

        #region IDisposable Miembros

        public void Dispose()
        {
            // Does nothing if Set_Appserver never created a channel.
            if (com != null)
            {
                // A faulted WCF channel is aborted, because calling Close on a faulted channel
                // throws. In any other state, Close shuts the channel down in an orderly way.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

        #endregion

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Forwards the code with no retry. A lost connection or a timeout is reported with
                // the fixed message.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The array is cast inside the try, so a wrong input type surfaces as a
                // COMException whose text names InvalidCastException.
                object[] pArrProg = ((object[])pArrPrograma);
                object[] objPathsOUT;
                com.BuscarPathProgramaArreglo(pArrProg, pStParams, pStTipUsua, pStCodUsua, out objPathsOUT);
                // pDataOUT is assigned only after a successful call; every failure path throws
                // instead.
                pDataOUT = objPathsOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] o = ((object[])pDataIN);
                // Returns the service's integer result unchanged, with the same error handling as
                // BuscarPathProgramaArreglo.
                return com.GenerarRMT(o);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Casts the input inside the try and forwards it; nothing is returned.
                object[] o = ((object[])pDataIN);
                com.AsignaEmpresa(o);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The only method outside the AS_ group that reconnects and repeats the call after a lost
        /// connection or a timeout. The repeat casts the input again and is not guarded by any
        /// handler.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] o = ((object[])pDataIN);
                object[] objRespuesta;
                // The int result and pStError come straight from the service; no status value is
                // interpreted here.
                int i = com.EjecutarSQL(o, out objRespuesta, out pStError);
                pDataOUT = objRespuesta;
                return i;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] o = ((object[])pDataIN);
                object[] objRespuesta;
                int i = com.EjecutarSQL(o, out objRespuesta, out pStError);
                pDataOUT = objRespuesta;
                return i;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] o = ((object[])pDataIN);
                object[] objRespuesta;
                int i = com.EjecutarSQL(o, out objRespuesta, out pStError);
                pDataOUT = objRespuesta;
                return i;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same shape as EjecutarSQL but without a retry. Connection problems and timeouts end in a
        /// COMException with the fixed message.
        /// </summary>
        public int EjecutaProc(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] o = ((object[])pDataIn);
                object[] objRespuesta;
                int i = com.EjecutaProc(o, out objRespuesta, out pStError);
                pDataOut = objRespuesta;
                return i;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion
    }
}
