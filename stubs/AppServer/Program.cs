// Stand-in application server program: hosts ServidorPrueba on loopback until Enter is pressed
// or the process is ended. Arguments: [port] [user] [password].
using System;
using System.ServiceModel;
using System.Threading;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int vPuerto = args.Length > 0 ? int.Parse(args[0]) : 8523;
            if (args.Length > 2)
            {
                ServidorPrueba.g_usuario = args[1];
                ServidorPrueba.g_clave = args[2];
            }
            ServiceHost vHost = ServidorPrueba.Abrir(vPuerto);
            Console.WriteLine("Servidor de prueba en net.tcp://localhost:" + vPuerto + "/KNmFbl1n; Enter para terminar");
            // With no console input (started in the background), run until the process is ended.
            if (Console.ReadLine() == null)
            {
                Thread.Sleep(Timeout.Infinite);
            }
            vHost.Close();
        }
    }
}
