using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KNMRTSERBD.Tests
{
    /// <summary>
    /// Starts the application server's stand-in as the README does, `mono AppServer.exe PORT`, on
    /// a free port of localhost, and stops its process at the end.
    /// </summary>
    public class Servidor : IDisposable
    {
        Process proceso;

        public int Puerto { get; private set; }

        public Servidor()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Iniciar();
        }

        void Iniciar()
        {
            string carpeta = AppDomain.CurrentDomain.BaseDirectory.Replace(
                Path.Combine("tests", "KNMRTSER.Tests"), Path.Combine("stubs", "AppServer"));
            ProcessStartInfo inicio = new ProcessStartInfo("mono", "AppServer.exe " + Puerto)
            {
                WorkingDirectory = carpeta,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            proceso = Process.Start(inicio);
            // The stand-in prints one line once it listens.
            proceso.StandardOutput.ReadLine();
        }

        public void Reiniciar()
        {
            Detener();
            Iniciar();
        }

        void Detener()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }

        public void Dispose()
        {
            Detener();
        }
    }
}
