// Stand-in for the application server, which is a whole server with its own database and is not
// rebuilt here. It hosts the library's own IKNmPastrWCF contract over net.tcp on 127.0.0.1 and
// answers each call from its input and the state of the caller's session; it runs no SQL.
// Usage: mono Appserver.exe [port]   (default port 8090)
using System;
using System.Collections.Generic;
using System.ServiceModel;
using KNmPastrBD.ServiceReference;

namespace Appserver
{
    // Mono sends a FaultException's own text to the client only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Appserver : IKNmPastrWCF
    {
        private string user;
        private object company;
        private readonly Dictionary<string, object> data = new Dictionary<string, object>();
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        private readonly List<string> outputs = new List<string>();

        public static ServiceHost Open(string port)
        {
            var host = new ServiceHost(typeof(Appserver));
            host.AddServiceEndpoint(typeof(IKNmPastrWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + port + "/IKNmPastrWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = Open(args.Length > 0 ? args[0] : "8090");
            Console.WriteLine("Appserver stand-in listening on " + host.Description.Endpoints[0].Address);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        private void LoggedIn()
        {
            if (user == null)
                throw new FaultException("No session: ProgramLogin must be called first");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            string name = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(name))
            {
                pStError = "Login refused: no user given";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            LoggedIn();
            data[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            LoggedIn();
            // The provider's params are the ones given here, as in AS_Execute; OwnerData tells how many came.
            parameters[ProviderName] = Params[0];
            OwnerData = Params.Length;
            object records;
            data.TryGetValue(ProviderName, out records);
            RecsOut = records == null ? 0 : 1;
            return records;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedIn();
            return ProviderName + ":" + string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            LoggedIn();
            return string.Join(",", data.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            LoggedIn();
            object value;
            parameters.TryGetValue(ProviderName, out value);
            return value;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            LoggedIn();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoggedIn();
            parameters[ProviderName] = Params;
            OwnerData = CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            LoggedIn();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn();
            outputs.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = Array.ConvertAll(pArrPrograma, code => (object)("/programas/" + code + ".exe"));
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn();
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn();
            pDataOUT = new object[] { company, pDataIN[0], string.Join(",", outputs) };
            pStError = "";
            return 0;
        }
    }
}
