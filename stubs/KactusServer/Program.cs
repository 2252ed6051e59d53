// Stand-in for the Kactus application server, which can't be had here. It hosts the contract
// KNmRerswBD.ServiceReference.IAppService over net.tcp, one service instance per session, and answers
// each operation from its input and an SQLite database in memory (SQLite's functions stand for the
// stored procedures). Runs on Mono: mono KactusServer.exe PORT USER PASSWORD
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmRerswBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KactusServer
{
    // Mono's dispatcher ignores [ServiceKnownType], so every request arrives here as a raw message
    // and its parts are read and written with object[] as a known type.
    [ServiceContract(Namespace = AppService.Ns, SessionMode = SessionMode.Required)]
    public interface IRawService
    {
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message Process(Message request);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppService : IRawService, IAppService
    {
        internal const string Ns = "http://kactus";
        internal static SqliteConnection Db;
        internal static string User, Password;

        string user;
        object company;
        readonly Dictionary<string, object> lastParams = new Dictionary<string, object>();

        public Message Process(Message request)
        {
            string action = request.Headers.Action;
            string op = action.Substring(action.LastIndexOf('/') + 1);
            Console.WriteLine(op);
            try
            {
                if (user == null && op != "ProgramLogin")
                    throw new InvalidOperationException("Sesión no iniciada");
                MethodInfo method = typeof(IAppService).GetMethod(op);
                ParameterInfo[] parts = method.GetParameters();
                object[] args = new object[parts.Length];
                XmlDictionaryReader reader = request.GetReaderAtBodyContents();
                reader.ReadStartElement(op, Ns);
                while (reader.IsStartElement())
                {
                    ParameterInfo part = parts.First(p => p.Name == reader.LocalName);
                    args[part.Position] = Serializer(PartType(part), part.Name).ReadObject(reader);
                }
                object result;
                try
                {
                    result = method.Invoke(this, args);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
                return Message.CreateMessage(request.Version, action + "Response", new Reply(method, result, args));
            }
            catch (Exception e)
            {
                MessageFault fault = MessageFault.CreateFault(FaultCode.CreateSenderFaultCode("Error", Ns), e.Message);
                return Message.CreateMessage(request.Version, fault, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
        }

        static Type PartType(ParameterInfo part)
        {
            return part.ParameterType.IsByRef ? part.ParameterType.GetElementType() : part.ParameterType;
        }

        static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type, name, Ns, new[] { typeof(object[]) });
        }

        // Writes <Op>Response: <Op>Result, then the ref and out parts.
        class Reply : BodyWriter
        {
            readonly MethodInfo method;
            readonly object result;
            readonly object[] args;

            public Reply(MethodInfo method, object result, object[] args) : base(true)
            {
                this.method = method;
                this.result = result;
                this.args = args;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(method.Name + "Response", Ns);
                if (method.ReturnType != typeof(void))
                    Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                foreach (ParameterInfo part in method.GetParameters().Where(p => p.ParameterType.IsByRef))
                    Serializer(PartType(part), part.Name).WriteObject(writer, args[part.Position]);
                writer.WriteEndElement();
            }
        }

        // Runs sql with values as its positional parameters; returns at most count rows (-1: all).
        internal static List<object[]> Query(string sql, IEnumerable<object> values, int count = -1)
        {
            lock (Db)
            {
                using (SqliteCommand command = new SqliteCommand(sql, Db))
                {
                    foreach (object value in values ?? new object[0])
                        command.Parameters.Add(new SqliteParameter { Value = value });
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        List<object[]> rows = new List<object[]>();
                        while ((count < 0 || rows.Count < count) && reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                        }
                        return rows;
                    }
                }
            }
        }

        static string Marks(object[] values)
        {
            return string.Join(", ", values.Select(v => "?"));
        }

        static int Run(Func<object[]> work, out object[] data, out string error)
        {
            try
            {
                data = work();
                error = "";
                return 0;
            }
            catch (SqliteException e)
            {
                data = null;
                error = e.Message;
                return 1;
            }
        }

        /// <summary>
        /// Each Delta entry is inserted as a plain row of values. A MIDAS delta packet also carries
        /// modified and deleted records, and this stub never applies those.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> failed = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                if (MaxErrors >= 0 && failed.Count > MaxErrors)
                    break;
                try
                {
                    Query("INSERT INTO " + ProviderName + " VALUES (" + Marks(row) + ")", row);
                }
                catch (SqliteException)
                {
                    failed.Add(row);
                }
            }
            ErrorCount = failed.Count;
            return failed.Count == 0 ? null : failed.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lastParams[ProviderName] = Params;
            // Options and OwnerData are ignored. The result is an array of rows rather than the
            // data packet that MIDAS's AS_GetRecords returns.
            object[] rows = Query(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + ProviderName : CommandText, Params, Count).ToArray<object>();
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            return Query("SELECT name FROM sqlite_master WHERE type = 'table'", null).Select(r => r[0]).ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            object value;
            lastParams.TryGetValue(ProviderName, out value);
            return value;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object key = Query("SELECT name FROM pragma_table_info(?)", new object[] { ProviderName })[0][0];
            return Query("SELECT * FROM " + ProviderName + " WHERE \"" + key + "\" = ?", new[] { Row }).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lastParams[ProviderName] = Params;
            Query(CommandText, Params as object[]);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (Equals(pDataIN[0], User) && Equals(pDataIN[1], Password))
            {
                user = User;
                pDataOUT = new object[] { user };
                return 0;
            }
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Query("INSERT INTO SALIDAS VALUES (?, ?, ?, ?)", new object[] { pStCodProg, user, company, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => p + ".exe " + pStParams).ToArray<object>();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            return Run(() => Query((string)pDataIN[0], pDataIN.Skip(1)).ToArray<object>(), out pDataOUT, out pStError);
        }

        public int EjecutaProc(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            object[] args = pDataIn.Skip(1).ToArray();
            return Run(() => Query("SELECT " + pDataIn[0] + "(" + Marks(args) + ")", args)[0], out pDataOut, out pStError);
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            AppService.User = args[1];
            AppService.Password = args[2];
            AppService.Db = new SqliteConnection("Data Source=:memory:");
            AppService.Db.Open();
            AppService.Query("CREATE TABLE SALIDAS (PROGRAMA, USUARIO, EMPRESA, FECHA DATETIME)", null);
            string address = "net.tcp://localhost:" + args[0] + "/";
            ServiceHost host = new ServiceHost(typeof(AppService));
            host.AddServiceEndpoint(typeof(IRawService), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            Console.WriteLine("KactusServer listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
