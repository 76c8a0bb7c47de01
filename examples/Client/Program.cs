// Example of the COM client's part: `mono Client.exe localhost:8100 KNMRTSERWCF user password [SQL…]`
using System;
using KNMRTSERBD;

namespace Client
{
    class Program
    {
        static void Main(string[] args)
        {
            KNMRTSER servidor = new KNMRTSER();
            servidor.Set_Appserver(args[0], args[1]);

            object datos;
            string error;
            int retorno = servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + retorno + " [" + Texto(datos) + "] " + error);
            Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());

            // Arguments from the fifth on are each sent as one statement with no parameters, so a
            // run with only host, service, user and password sends none.
            for (int i = 4; i < args.Length; i++)
            {
                retorno = servidor.EjecutarSQL(new object[] { args[i] }, out datos, out error);
                Console.WriteLine("EjecutarSQL: " + retorno + " [" + Texto(datos) + "] " + error);
            }
            servidor.Dispose();
        }

        static string Texto(object datos)
        {
            // An array, such as the flattened row values of EjecutarSQL, is joined with commas;
            // anything else goes through Convert.ToString, which gives an empty string for null.
            return datos is object[] ? string.Join(", ", (object[])datos) : Convert.ToString(datos);
        }
    }
}
