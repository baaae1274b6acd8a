// Does the desktop application's part: it creates the gateway (there through COM, by the ProgId
// KBpPrGarBD.KBpPrGar), signs in and runs one SQL statement.
// Usage: dotnet run --project example -- <host> <port> <user> <password> "<sql>" [value ...]
using System;
using System.Linq;
using ProgramGateway;

class Program
{
    static int Main(string[] args)
    {
        ProgramGatewayClient gateway = new ProgramGatewayClient();
        try
        {
            gateway.Set_Appserver(args[0], args[1]);
            object loginOut;
            string error;
            if (gateway.ProgramLogin(new object[] { args[2], args[3] }, out loginOut, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("Server date: " + gateway.BuscarFechaServidor());

            object rows;
            if (gateway.EjecutarSQL(args.Skip(4).ToArray<object>(), out rows, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            foreach (object[] row in (object[])rows)
            {
                Console.WriteLine(string.Join(" | ", row));
            }
            return 0;
        }
        finally
        {
            gateway.Dispose();
        }
    }
}
