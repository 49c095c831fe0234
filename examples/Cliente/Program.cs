// Does the host's part: what the Kactus client program does with KPePares through COM.
using System;
using KPeParesBD;

namespace Cliente
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            KPePares servidor = new KPePares();
            // Arguments in order: host, port, user, password, and the provider name given to
            // AS_GetRecords. A missing one throws IndexOutOfRangeException when it is reached.
            servidor.Set_Appserver(args[0], args[1]);
            object datosUsuario;
            string error;
            // ProgramLogin returns 1 on failure with the reason in error; the program prints that
            // reason and exits with code 1.
            if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out datosUsuario, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            // The user data comes back as an object array, and its second element is printed.
            Console.WriteLine(((object[])datosUsuario)[1]);
            int recs;
            object parametros = DBNull.Value;
            object ownerData = null;
            // Count -1 with an empty command text gives every row of the provider against the test
            // server, with recs set to their count.
            object filas = servidor.AS_GetRecords(args[4], -1, out recs, 0, "", ref parametros, ref ownerData);
            foreach (object[] fila in (object[])filas)
                Console.WriteLine(string.Join("\t", fila));
            Console.WriteLine(recs);
            Console.WriteLine(servidor.BuscarFechaServidor());
            servidor.Dispose();
            return 0;
        }
    }
}
