/*
 * Exposes a remote application server to COM clients. KNmPastr implements IKNmPastr and
 * Midas.IAppServer by forwarding each call to a WCF channel of IKNmPastrWCF. Along the way it
 * turns arrays passed as plain objects into object[] and server errors into COMException.
 * Set_Appserver must come first to record the address and build the channel, and ProgramLogin
 * records its input so that InicializaServer can rebuild the channel and repeat that login after a
 * failure. Some methods reconnect and retry once after a communication failure while others only
 * report it, and Dispose closes or aborts the channel depending on its state.
 */
using System;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmPastrBD
{
    /// <summary>
    /// Declara todos los métodos que accede en el Appserver
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true),
    System.Runtime.InteropServices.Guid("5992B9F6-DD00-4576-AC97-E446192DDB71")]
    public interface  IKNmPastr
    {
        /// <summary>
        /// Must be called before any other member, because it stores the address and creates the
        /// channel that every other call uses.
        /// </summary>
        void Set_Appserver(string pStIp, string pStPuerto);
        /// <summary>
        /// Returns the server's code unchanged; the class treats 1 as a failed login, with the
        /// reason in p_txtError.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        /// <summary>
        /// pDataIN is expected to be an object[] or DBNull; DBNull is sent as the one-element array
        /// [""].
        /// </summary>
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        /// <summary>
        /// Returns the server's code, with result rows in pDataOUT and the server's error text in
        /// pStError.
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
    /// <summary>
    /// Implementa los métodos que acceden a los recursos del Appserver
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true), 
    System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual), 
    System.Runtime.InteropServices.Guid("68DC727C-5EBD-449F-AD41-16898CE94559"),
    System.Runtime.InteropServices.ProgId("KNmPastrBD.KNmPastr")]
    public class KNmPastr : IKNmPastr, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended to the exception's full type name in the COM error raised for timeouts and, in
        /// several methods, for communication failures, in place of the exception's own text.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente" ;
        // para cuando cambian de server 
        private KNmPastrBD.ServiceReference.IKNmPastrWCF com;
        //variables de inicializacion
        private object g_data_in;
        /// <summary>
        /// Together with g_data_in, these hold the input of the last ProgramLogin call and the
        /// output and error text of the login that InicializaServer repeats.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        // valores para el appserver
        private string g_Ip;
        /// <summary>
        /// With g_Ip, this holds the address last passed to Set_Appserver, which InicializaServer
        /// reuses to rebuild the channel.
        /// </summary>
        private string g_Puerto;


        /// <summary>
        /// Leaves the channel null, so a call made before Set_Appserver fails on the null channel
        /// and reaches COM as a COMException from the general catch.
        /// </summary>
        public KNmPastr()
        {
           

        }
        /// <summary>
        /// Inicializa el Appserver
        /// </summary>
        /// <returns></returns>
        private void InicializaServer()
        {
            // Builds a fresh channel to the stored address and then repeats the last ProgramLogin
            // input, because the contract requires sessions and a new channel starts a new one.
            Set_Appserver(g_Ip, g_Puerto);
            // A return value of 1 is treated as a failed login and raised to the COM caller with
            // the server's error text. A communication or timeout failure inside ProgramLogin
            // returns 1 too, with the exception's text, so it raises here as well.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }

           
        }
        #region Interfaz IAppServer

        /// <summary>
        /// Forwards a Midas delta to the server and returns its result, with null mapped to
        /// DBNull.Value so the COM caller receives a database null instead of an empty variant.
        /// </summary>
        public object AS_ApplyUpdates(
            string ProviderName,
            object Delta,
            int MaxErrors,
            out int ErrorCount,
            ref object OwnerData)
        {
            object resultado;
            try
            {
                // Only a communication failure triggers a single reconnect and retry. A timeout
                // reconnects but is reported, because the server may already have applied the
                // delta. A fault returned by the server is passed on without retrying.
                resultado = this.com.AS_ApplyUpdates(ProviderName, Delta,
                   MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                {
                    return DBNull.Value;
                }
                else
                    return resultado;
            }
            catch (FaultException ex)
            {
                // A fault comes back from the server, so only its message is passed on, with no
                // type name in front.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException) 
            {
                // The retry runs outside the try, so if the reconnect or the second call fails,
                // that exception leaves the method unwrapped, or as the COMException raised by
                // InicializaServer for a failed login.
                InicializaServer();
                resultado = this.com.AS_ApplyUpdates(ProviderName, Delta,
                   MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                {
                    return DBNull.Value;
                }
                else
                    return resultado;  
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                // The type name and message are joined with no separator, so the text reads, for
                // example, System.TimeoutExceptionEl tiempo de inactividad ha sido superado, ...
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Any other exception, including an argument of the wrong type, reaches COM as its
                // full type name joined directly to its message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalises Params into the object[] the WCF contract expects before sending it, and
        /// normalises a null CommandText to an empty string.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut,
            int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A database null first becomes an empty string and is then wrapped below, so it is
            // sent as the one-element array [""].
            if ((Params is DBNull))
            {
                Params = "";
            }
            object[] aParams;
            if ((Params is object[]) && !(Params is DBNull))
            {
                aParams = (object[])Params;
            }
            else
            {
                // Any single value, including null, is wrapped in a one-element array; for
                // example, Params = 5 is sent as [5].
                aParams = new object[1];
                aParams[0] = Params;
            }
            object objTemp;

            try
            {
                objTemp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams,
                                                       ref OwnerData);
                // Params is reset after the call, so the caller gets an empty string back and
                // never sees what the server put in aParams.
                Params = "";
                return objTemp;

            }

            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                objTemp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams,
                                                       ref OwnerData);
                Params = "";
                return objTemp;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates and the other calls, a timeout here also reconnects and
                // sends the same request once more.
                InicializaServer();
                objTemp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams,
                                                       ref OwnerData);
                Params = "";
                return objTemp;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A null Data is sent as a null array, and any other value that is not an array fails the
        /// cast inside the try, reaching COM as a COMException that names InvalidCastException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Declared outside the try so that the retry after a reconnect sends the same
            // converted array.
            object[] aData = null;
            try
            {
                if (!(Data is DBNull))
                {
                    aData = (object[])Data;
                }
                else
                {
                    aData = new object[1];
                    aData[0] = "";
                }

                return com.AS_DataRequest(ProviderName, aData);

            }

            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, aData);
            }
            catch (TimeoutException ex)
            {
                // A timeout is reported without reconnecting, unlike AS_ApplyUpdates, so the
                // channel is left as it was.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's list of provider names, asking once more on a new channel after a
        /// communication failure.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }

            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {

                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData goes to the server by reference and comes back with whatever the server set,
        /// on the first attempt or on the retry.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row and RequestType are sent unchanged, with no array conversion, unlike AS_GetRecords
        /// and AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Params and OwnerData pass through by reference without conversion, and no failure leads
        /// to a retry, so the command is never sent a second time from here.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion
        #region implementacion IKNmPastr
        /// <summary>
        /// Stores the input before casting it, so InicializaServer later repeats exactly this
        /// value. The input must be an object[] or null; anything else ends in the general catch.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] vpData_in = (object[])p_data_in;
                object[] vpData_Out;
                int Retorno;
                Retorno = com.ProgramLogin(vpData_in, out vpData_Out, out p_txtError);
                p_data_out = vpData_Out;
                return Retorno;
            }
            catch (FaultException ex)
            {
                // When InicializaServer repeats the login, a fault raised here leaves the
                // reconnecting method as this COMException, carrying the server's message.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // On a communication or timeout failure this returns the failure code 1 with the
                // message in p_txtError and 0 as the output data, rather than raising an error.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }


        /// <summary>
        /// Converts DBNull the same way AS_DataRequest does, but the cast happens before the try,
        /// so an input that is not an array leaves as a plain InvalidCastException rather than a
        /// COMException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] aData;
            if ((pDataIN is DBNull))
            {
                aData = new object[1];
                aData[0] = "";
            }
            else
            {
                aData = (object[])pDataIN;
            }
            try
            {
                object[] vpData_Out;
                int Retorno;
                Retorno = com.Generic(aData, out vpData_Out);
                pDataOUT = vpData_Out;
                return Retorno;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No reconnect happens here, so a communication failure is reported with the
                // inactivity text and the channel stays as it is.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// From here on, errors put two spaces between the type name and the text, for example
        /// System.TimeoutException  El tiempo de inactividad ha sido superado, ...
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the code to the server with no reconnect on any failure; each error is raised to
        /// COM as a COMException.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[] or null, and pDataOUT is set only when the call
        /// returns, because every failure path throws.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] vpData_In = (object[])pArrPrograma;
                object[] vpData_Out;
                com.BuscarPathProgramaArreglo(vpData_In, pStParams, pStTipUsua, pStCodUsua, out vpData_Out);
                pDataOUT = vpData_Out;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's integer result unchanged and never reconnects, whatever the
        /// failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] vpData_In = (object[])pDataIN;
                return com.GenerarRMT(vpData_In);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The input is cast to object[] inside the try, so a value of another type reaches COM as
        /// a COMException that names InvalidCastException.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] vpData_In = (object[])pDataIN;
                com.AsignaEmpresa(vpData_In);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the request array to the server's EjecutarSQL operation. The server's code is
        /// returned, its rows go to pDataOUT and its error text to pStError.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] vpData_In = (object[])pDataIN;
                object[] vpData_Out;
                int Retorno;
                Retorno = com.EjecutarSQL(vpData_In, out vpData_Out, out pStError);
                pDataOUT = vpData_Out;
                return Retorno;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The cast is repeated because the variables of the try block are out of scope
                // here. This retry is not guarded, so a second failure leaves the method as the
                // original exception type.
                object[] vpData_In = (object[])pDataIN;
                object[] vpData_Out;
                int Retorno;
                Retorno = com.EjecutarSQL(vpData_In, out vpData_Out, out pStError);
                pDataOUT = vpData_Out;
                return Retorno;
            }
            catch (TimeoutException ex)
            {
                // The statement may already have run on the server, so it is not sent again.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
#endregion
        
        ///<summary>
        ///Crea la conexion con el Appserver 
        ///</summary>
        ///<param name="pStIp">Ip del Appserver</param>
        ///<param name="pStPuerto">Puerto del Appserver</param>
        public void Set_Appserver(string pStIp,string pStPuerto)
        {
            // Stored before the channel is built, so InicializaServer can rebuild it with the same
            // address after a failure.
            g_Ip = pStIp;
            g_Puerto = pStPuerto;
            // Aborts any earlier channel, whose connection may be gone, before replacing it.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The proxy is built for the given IP and port, and only its Channel is kept as the
            // channel every call uses.
            com = new ServiceWrapper<KNmPastrBD.ServiceReference.IKNmPastrWCF>(pStIp, pStPuerto).Channel;    
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Calls Close only on a channel that is not faulted, because closing a faulted WCF channel
        /// throws; Abort tears it down without that exchange.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                IClientChannel channel = (IClientChannel)this.com;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
    
    }

}
