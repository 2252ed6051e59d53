/*
 * Connects a KNmRersw to the server named by the first two arguments and logs in with the next
 * two. Only if that returns 0 does it run the last argument as SQL and print each row with its
 * values joined by " | ". The exit code is the last call's result, where 0 means success.
 */
using System;
using KNmRerswBD;

namespace Cliente
{
    // Does the COM host's part: Cliente HOST PORT USER PASSWORD SQL
    class Program
    {
        static int Main(string[] args)
        {
            KNmRersw server = new KNmRersw();
            server.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            int result = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + result + (result == 0 ? "" : " " + error));
            if (result == 0)
            {
                result = server.EjecutarSQL(new object[] { args[args.Length - 1] }, out dataOut, out error);
                Console.WriteLine("EjecutarSQL: " + result + (result == 0 ? "" : " " + error));
                foreach (object row in (object[])dataOut ?? new object[0])
                {
                    Console.WriteLine(string.Join(" | ", (object[])row));
                }
            }
            server.Dispose();
            return result;
        }
    }
}
