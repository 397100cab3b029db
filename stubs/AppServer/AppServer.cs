// Stand-in for the application server: it hosts IKNmIcomsWCF so that KNmIcoms can be run here.
// Each answer is computed from the call's input; no business logic and no SQL run here. Mono's
// WCF ignores [ServiceKnownType], so an object part carries only primitive values: hence the
// string answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmIcomsBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKNmIcomsWCF
    {
        bool loggedIn;
        readonly Dictionary<string, object> providerParams = new Dictionary<string, object>();

        /// <summary>Hosts the service at net.tcp://localhost:port/IKNmIcomsWCF and opens it.</summary>
        public static ServiceHost Host(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKNmIcomsWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/IKNmIcomsWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Host(int.Parse(args[0]));
            Console.WriteLine("AppServer listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        static string Text(object value)
        {
            object[] array = value as object[];
            return array == null ? Convert.ToString(value) : string.Join(",", array);
        }

        /// <summary>Writes the call's log line; every operation but the two open ones needs a login.</summary>
        void Call(string operation, bool needsLogin, params object[] given)
        {
            Console.WriteLine(operation + " " + string.Join(" ", given.Select(Text)));
            if (needsLogin && !loggedIn)
                throw new FaultException(operation + ": the session has not logged in");
        }

        void Use(string providerName)
        {
            if (!providerParams.ContainsKey(providerName))
                providerParams[providerName] = null;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("ProgramLogin", false, pDataIN);
            pDataOUT = pDataIN;
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Text(pDataIN[0])))
            {
                pStError = "The user is not valid";
                return 1;
            }
            loggedIn = true;
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor", false);
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", true, pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", true, pDataIN);
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", true, pStCodProg);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", true, pDataIN);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", true, pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(programa => (object)string.Join(" ", programa, pStParams, pStTipUsua, pStCodUsua)).ToArray();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", true, pDataIN);
            pDataOUT = pDataIN;
            if (pDataIN.Length == 0 || string.IsNullOrEmpty(Text(pDataIN[0])))
            {
                pStError = "The SQL text is empty";
                return 1;
            }
            pStError = "";
            return 0;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", true, ProviderName, Count, Options, CommandText, Params, OwnerData);
            Use(ProviderName);
            RecsOut = Params.Length;
            return ProviderName + "|" + CommandText + "|" + Text(Params);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", true, ProviderName, Data);
            Use(ProviderName);
            return Text(Data);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", true, ProviderName, Row, RequestType, OwnerData);
            Use(ProviderName);
            return Row;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", true, ProviderName, Delta, MaxErrors, OwnerData);
            Use(ProviderName);
            ErrorCount = 0;
            return null;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", true, ProviderName, CommandText, Params, OwnerData);
            providerParams[ProviderName] = Params;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", true, ProviderName, OwnerData);
            Use(ProviderName);
            return providerParams[ProviderName];
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames", true);
            return string.Join(",", providerParams.Keys);
        }
    }
}
