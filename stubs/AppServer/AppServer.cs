// Stand-in for the application server behind ServiceReference.IKNMRTSERWCF, which can't be had.
// `mono AppServer.exe PORT` hosts the contract at net.tcp://localhost:PORT/KNMRTSERWCF and keeps
// one SQLite database in memory, shared by all sessions, from which it computes every answer.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using Mono.Data.Sqlite;
using KNMRTSERBD.ServiceReference;

namespace AppServer
{
    class Program
    {
        static void Main(string[] args)
        {
            KNMRTSERWCF.Conexion.Open();
            KNMRTSERWCF.Consultar("CREATE TABLE LLAMADAS (OPERACION TEXT, DATOS TEXT)", new object[0]);

            ServiceHost host = new ServiceHost(typeof(KNMRTSERWCF), new Uri("net.tcp://localhost:" + args[0]));
            host.AddServiceEndpoint(typeof(IKNMRTSERWCF), new NetTcpBinding(SecurityMode.None), "KNMRTSERWCF");
            host.Open();
            Console.WriteLine("Escuchando en net.tcp://localhost:" + args[0] + "/KNMRTSERWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    class KNMRTSERWCF : IKNMRTSERWCF
    {
        public static readonly SqliteConnection Conexion = new SqliteConnection("Data Source=:memory:");

        bool g_logueado;

        /// <summary>
        /// Runs sql with parametros as @p1, @p2…. A statement that reads gives its rows; one that
        /// changes gives null, with the number of rows changed in cambiadas.
        /// </summary>
        public static List<object[]> Consultar(string sql, IList<object> parametros, out int cambiadas)
        {
            lock (Conexion)
            {
                using (SqliteCommand comando = new SqliteCommand(sql, Conexion))
                {
                    for (int i = 0; i < parametros.Count; i++)
                    {
                        comando.Parameters.AddWithValue("@p" + (i + 1), parametros[i]);
                    }
                    using (SqliteDataReader lector = comando.ExecuteReader())
                    {
                        cambiadas = lector.RecordsAffected;
                        if (lector.FieldCount == 0) { return null; }
                        List<object[]> filas = new List<object[]>();
                        while (lector.Read())
                        {
                            object[] fila = new object[lector.FieldCount];
                            for (int i = 0; i < fila.Length; i++)
                            {
                                fila[i] = lector.IsDBNull(i) ? null : lector.GetValue(i);
                            }
                            filas.Add(fila);
                        }
                        return filas;
                    }
                }
            }
        }

        public static List<object[]> Consultar(string sql, IList<object> parametros)
        {
            int cambiadas;
            return Consultar(sql, parametros, out cambiadas);
        }

        /// <summary>
        /// The rows as text, one line a row, values split by tabs.
        /// </summary>
        static string Texto(List<object[]> filas)
        {
            List<string> lineas = new List<string>();
            foreach (object[] fila in filas ?? new List<object[]>())
            {
                lineas.Add(string.Join("\t", fila));
            }
            return string.Join("\n", lineas);
        }

        void ValidarSesion()
        {
            if (!g_logueado) { throw new FaultException("La sesión no ha iniciado, por favor ingrese nuevamente"); }
        }

        void Registrar(string operacion, IEnumerable<object> datos)
        {
            Consultar("INSERT INTO LLAMADAS (OPERACION, DATOS) VALUES (@p1, @p2)", new object[] { operacion, string.Join("\t", datos) });
        }

        string Leer(string ProviderName, string CommandText, IList<object> parametros, out int RecsOut)
        {
            List<object[]> filas = Consultar(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, parametros);
            RecsOut = filas == null ? 0 : filas.Count;
            return Texto(filas);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            try
            {
                Consultar((string)Delta, new object[0]);
                ErrorCount = 0;
                return null;
            }
            catch (SqliteException e)
            {
                ErrorCount = 1;
                return e.Message;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidarSesion();
            return Leer(ProviderName, CommandText, Params, out RecsOut);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            int filas;
            return Leer(ProviderName, (string)Data[0], new object[0], out filas);
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            return Texto(Consultar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", new object[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarSesion();
            List<object> columnas = new List<object>();
            foreach (object[] fila in Consultar("SELECT name FROM pragma_table_info(@p1)", new object[] { ProviderName }))
            {
                columnas.Add(fila[0]);
            }
            return string.Join("\t", columnas);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarSesion();
            return Texto(Consultar("SELECT * FROM " + ProviderName + " WHERE rowid = @p1", new object[] { Row }));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            Consultar(CommandText, Params == null ? new object[0] : new object[] { Params });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            pStError = "";
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o contraseña no válidos";
                return 1;
            }
            g_logueado = true;
            pDataOUT = new object[] { pDataIN[0] };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidarSesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            Registrar("ActualizarSalidas", new object[] { pStCodProg });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                pDataOUT[i] = pArrPrograma[i] + ".exe " + pStParams;
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            Registrar("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            Registrar("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            pDataOUT = new object[0];
            pStError = "";
            try
            {
                object[] parametros = new object[pDataIN.Length - 1];
                Array.Copy(pDataIN, 1, parametros, 0, parametros.Length);
                int cambiadas;
                List<object[]> filas = Consultar((string)pDataIN[0], parametros, out cambiadas);
                if (filas == null) { return cambiadas; }
                List<object> valores = new List<object>();
                foreach (object[] fila in filas) { valores.AddRange(fila); }
                pDataOUT = valores.ToArray();
                return filas.Count;
            }
            catch (SqliteException e)
            {
                pStError = e.Message;
                return -1;
            }
        }
    }
}
