// Stand-in for the application server behind IKBpPrGarWCF, run under Mono: it hosts the contract
// at net.tcp://localhost:<port>/ and answers each call from one in-memory SQLite database, in which
// a provider is a table. Start: mono AppServer.exe <port> <user> <password>; it runs until its
// standard input closes.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using Mono.Data.Sqlite;
using ProgramGateway.ServiceReference;

[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
class AppServer : IKBpPrGarWCF, IDisposable
{
    static readonly object dbLock = new object();
    static SqliteConnection db;
    static string user, password;
    string signedIn, company;

    static void Main(string[] args)
    {
        user = args[1];
        password = args[2];
        db = new SqliteConnection("Data Source=:memory:");
        db.Open();
        NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
        binding.MaxReceivedMessageSize = int.MaxValue;
        binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
        ServiceHost host = new ServiceHost(typeof(AppServer));
        // Every desktop client keeps its session open, and a thread with it; Mono's default allows
        // only ten sessions.
        ThreadPool.SetMinThreads(100, 100);
        ServiceThrottlingBehavior throttle = new ServiceThrottlingBehavior();
        throttle.MaxConcurrentSessions = throttle.MaxConcurrentInstances = 1000;
        host.Description.Behaviors.Add(throttle);
        ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKBpPrGarWCF), binding, "net.tcp://localhost:" + args[0] + "/");
        foreach (OperationDescription op in endpoint.Contract.Operations)
        {
            op.Behaviors.Remove<DataContractSerializerOperationBehavior>();
            op.Behaviors.Add(new ArraySerializerBehavior(op));
        }
        host.Open();
        foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers) dispatcher.ErrorHandlers.Add(new FaultReply());
        Console.WriteLine("listening on port " + args[0]);
        Console.In.ReadToEnd();
        host.Abort();
    }

    // Mono ignores [ServiceKnownType] on synchronous operations, so object[] is added here.
    class ArraySerializerBehavior : DataContractSerializerOperationBehavior
    {
        public ArraySerializerBehavior(OperationDescription op) : base(op) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, new List<Type>(knownTypes) { typeof(object[]) });
        }
    }

    // Mono's own fault reply carries no RelatesTo, so the client never matches it to its request;
    // this one does, and carries the exception's message.
    class FaultReply : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (OperationContext.Current == null) return;
            fault = Message.CreateMessage(version, FaultCode.CreateReceiverFaultCode("InternalServiceFault", "http://kactus"), error.Message, null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }

    // WCF disposes the instance when its session ends.
    public void Dispose()
    {
        Console.WriteLine("session ended " + signedIn + " " + company);
    }

    // Writes the call's line, then refuses it in a session that has not signed in.
    void Call(string operation, params object[] input)
    {
        Console.WriteLine(operation + " " + string.Join(" ", input));
        if (signedIn == null) throw new FaultException(operation + ": the session has not signed in");
    }

    static string Quote(string identifier)
    {
        return "\"" + identifier.Replace("\"", "\"\"") + "\"";
    }

    // Runs sql with values bound as @p0, @p1, ...; returns at most max rows (all when max < 0),
    // each an object[] with DBNull sent as null.
    static object[] Query(string sql, object[] values, int max)
    {
        lock (dbLock)
        {
            using (SqliteCommand command = new SqliteCommand(sql, db))
            {
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    List<object> rows = new List<object>();
                    while ((max < 0 || rows.Count < max) && reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        for (int i = 0; i < row.Length; i++) if (row[i] is DBNull) row[i] = null;
                        rows.Add(row);
                    }
                    return rows.ToArray();
                }
            }
        }
    }

    static object[] Column(object[] rows, int index)
    {
        return Array.ConvertAll(rows, row => ((object[])row)[index]);
    }

    static object[] Columns(string table)
    {
        return Column(Query("SELECT name FROM pragma_table_info(@p0)", new object[] { table }, -1), 0);
    }

    public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
        Console.WriteLine("ProgramLogin " + pDataIN[0]);
        if (Equals(pDataIN[0], user) && Equals(pDataIN[1], password))
        {
            signedIn = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }
        pDataOUT = new object[0];
        pStError = "User or password is not valid";
        return 1;
    }

    public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
        Call("EjecutarSQL", pDataIN);
        pStError = "";
        try
        {
            object[] values = new object[pDataIN.Length - 1];
            Array.Copy(pDataIN, 1, values, 0, values.Length);
            pDataOUT = Query((string)pDataIN[0], values, -1);
            return 0;
        }
        catch (SqliteException ex)
        {
            pDataOUT = new object[0];
            pStError = ex.Message;
            return 1;
        }
    }

    public object AS_GetProviderNames()
    {
        Call("AS_GetProviderNames");
        return Column(Query("SELECT name FROM sqlite_master WHERE type = 'table'", new object[0], -1), 0);
    }

    public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
    {
        Call("AS_GetRecords", ProviderName, CommandText);
        object[] rows = Query(CommandText == "" ? "SELECT * FROM " + Quote(ProviderName) : CommandText, Params, Count);
        RecsOut = rows.Length;
        return rows;
    }

    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
    {
        Call("AS_ApplyUpdates", ProviderName);
        List<object> errors = new List<object>();
        foreach (object[] row in (object[])Delta)
        {
            if (MaxErrors >= 0 && errors.Count > MaxErrors) break;
            string[] names = new string[row.Length];
            for (int i = 0; i < row.Length; i++) names[i] = "@p" + i;
            try
            {
                Query("INSERT INTO " + Quote(ProviderName) + " VALUES (" + string.Join(", ", names) + ")", row, 0);
            }
            catch (SqliteException ex)
            {
                errors.Add(ex.Message);
            }
        }
        ErrorCount = errors.Count;
        return errors.Count == 0 ? null : errors.ToArray();
    }

    public object AS_GetParams(string ProviderName, ref object OwnerData)
    {
        Call("AS_GetParams", ProviderName);
        return Columns(ProviderName);
    }

    public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
    {
        Call("AS_RowRequest", ProviderName, Row);
        string sql = "SELECT * FROM " + Quote(ProviderName) + " WHERE " + Quote((string)Columns(ProviderName)[0]) + " = @p0";
        object[] rows = Query(sql, new object[] { Row }, 1);
        return rows.Length == 0 ? null : rows[0];
    }

    public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
    {
        Call("AS_Execute", ProviderName, CommandText);
        Query(CommandText, Params as object[] ?? new object[0], 0);
    }

    public object AS_DataRequest(string ProviderName, object[] Data)
    {
        Call("AS_DataRequest", ProviderName);
        return Data;
    }

    public DateTime BuscarFechaServidor()
    {
        Call("BuscarFechaServidor");
        return DateTime.Now;
    }

    public void AsignaEmpresa(object[] pDataIN)
    {
        Call("AsignaEmpresa", pDataIN);
        company = (string)pDataIN[0];
    }

    public void ActualizarSalidas(string pStCodProg)
    {
        Call("ActualizarSalidas", pStCodProg, signedIn, company);
    }

    public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
    {
        Call("BuscarPathProgramaArreglo", pArrPrograma);
        pDataOUT = Array.ConvertAll(pArrPrograma, code => (object)(code + ".exe " + pStParams));
    }

    public int GenerarRMT(object[] pDataIN)
    {
        Call("GenerarRMT", pDataIN);
        return pDataIN.Length;
    }

    public int Generic(object[] pDataIN, out object[] pDataOUT)
    {
        Call("Generic", pDataIN);
        pDataOUT = pDataIN;
        return pDataIN.Length;
    }
}
