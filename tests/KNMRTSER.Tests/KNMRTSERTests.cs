using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNMRTSERBD.Tests
{
    public class KNMRTSERTests : IClassFixture<Servidor>
    {
        readonly Servidor servidor;

        public KNMRTSERTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        internal static KNMRTSER Conectar(Servidor servidor)
        {
            KNMRTSER cliente = new KNMRTSER();
            cliente.Set_Appserver("localhost:" + servidor.Puerto, "KNMRTSERWCF");
            object datos;
            string error;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            return cliente;
        }

        static object[] Ejecutar(KNMRTSER cliente, params object[] sql)
        {
            object datos;
            string error;
            cliente.EjecutarSQL(sql, out datos, out error);
            Assert.Equal("", error);
            return (object[])datos;
        }

        [Fact]
        public void ProgramLogin_devuelve_el_usuario()
        {
            using (KNMRTSER cliente = new KNMRTSER())
            {
                cliente.Set_Appserver("localhost:" + servidor.Puerto, "KNMRTSERWCF");
                object datos;
                string error;

                Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
                Assert.Equal(new object[] { "ana" }, datos);
                Assert.Equal("", error);
            }
        }

        [Fact]
        public void ProgramLogin_rechazado_o_sin_arreglo()
        {
            using (KNMRTSER cliente = new KNMRTSER())
            {
                cliente.Set_Appserver("localhost:" + servidor.Puerto, "KNMRTSERWCF");
                object datos;
                string error;

                Assert.Equal(1, cliente.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
                Assert.Equal("Usuario o contraseña no válidos", error);
                Assert.Throws<COMException>(() => cliente.ProgramLogin("ana", out datos, out error));
            }
        }

        [Fact]
        public void Falla_del_servidor_llega_como_COMException_con_su_texto()
        {
            using (KNMRTSER cliente = new KNMRTSER())
            {
                cliente.Set_Appserver("localhost:" + servidor.Puerto, "KNMRTSERWCF");
                object datos;

                COMException e = Assert.Throws<COMException>(() => cliente.Generic(new object[] { "a" }, out datos));
                Assert.Equal("La sesión no ha iniciado, por favor ingrese nuevamente", e.Message);
            }
        }

        [Fact]
        public void Lectura_por_el_proveedor()
        {
            using (KNMRTSER cliente = Conectar(servidor))
            {
                Ejecutar(cliente, "CREATE TABLE LECTURA (ID, NOMBRE)");
                object parametros = null;
                object propietario = null;
                cliente.AS_Execute("LECTURA", "INSERT INTO LECTURA VALUES (1, 'uno'), (2, 'dos')", ref parametros, ref propietario);
                int filas;

                parametros = new object[] { 2 };
                Assert.Equal("dos", cliente.AS_GetRecords("LECTURA", -1, out filas, 0, "SELECT NOMBRE FROM LECTURA WHERE ID = @p1", ref parametros, ref propietario));
                Assert.Equal(1, filas);
                Assert.Equal("ID\tNOMBRE", cliente.AS_GetParams("LECTURA", ref propietario));
                // Other tests add tables to the shared server, so only the presence of LECTURA in
                // the newline-split list is checked.
                Assert.Contains("LECTURA", ((string)cliente.AS_GetProviderNames()).Split('\n'));
                // Row 1 is a rowid. The first row inserted into an empty SQLite table gets rowid
                // 1, and its values are joined by a tab.
                Assert.Equal("1\tuno", cliente.AS_RowRequest("LECTURA", 1, 0, ref propietario));
                // The first element of Data is the command, and each row becomes a line: "1\n2".
                Assert.Equal("1\n2", cliente.AS_DataRequest("LECTURA", new object[] { "SELECT ID FROM LECTURA ORDER BY ID" }));
            }
        }

        [Fact]
        public void Escritura_por_el_proveedor()
        {
            using (KNMRTSER cliente = Conectar(servidor))
            {
                Ejecutar(cliente, "CREATE TABLE ESCRITURA (VALOR)");
                object parametros = "a";
                object propietario = null;
                int errores;

                cliente.AS_Execute("ESCRITURA", "INSERT INTO ESCRITURA VALUES (@p1)", ref parametros, ref propietario);
                Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("ESCRITURA", "UPDATE ESCRITURA SET VALOR = VALOR || 'b'", 0, out errores, ref propietario));
                Assert.Equal(0, errores);
                // The UPDATE appended 'b' to the 'a' inserted above.
                Assert.Equal(new object[] { "ab" }, Ejecutar(cliente, "SELECT VALOR FROM ESCRITURA"));
            }
        }

        [Fact]
        public void AS_GetRecords_AS_DataRequest_y_Generic_convierten_sus_valores()
        {
            using (KNMRTSER cliente = Conectar(servidor))
            {
                Ejecutar(cliente, "CREATE TABLE CONVERSION (VALOR); INSERT INTO CONVERSION VALUES ('x')");
                object propietario = null;
                object parametros = DBNull.Value;
                int filas;
                object datos;

                Assert.Equal("x", cliente.AS_GetRecords("CONVERSION", -1, out filas, 0, null, ref parametros, ref propietario));
                Assert.Equal("", parametros);
                parametros = DBNull.Value;
                // '' = '' gives 1, while a NULL parameter would give NULL and so an empty line.
                // "1" therefore shows that DBNull arrived as an empty string.
                Assert.Equal("1", cliente.AS_GetRecords("CONVERSION", -1, out filas, 0, "SELECT @p1 = ''", ref parametros, ref propietario));
                parametros = 5;
                // 5 + 1 gives 6, so an integer passes unchanged.
                Assert.Equal("6", cliente.AS_GetRecords("CONVERSION", -1, out filas, 0, "SELECT @p1 + 1", ref parametros, ref propietario));
                Assert.Equal("", parametros);
                Assert.Equal("x", cliente.AS_DataRequest("CONVERSION", DBNull.Value));
                // Generic echoes its input, so 1 and a single empty string show that DBNull became
                // a one-element array.
                Assert.Equal(1, cliente.Generic(DBNull.Value, out datos));
                Assert.Equal(new object[] { "" }, datos);
            }
        }

        [Fact]
        public void EjecutarSQL_devuelve_cuenta_valores_y_error()
        {
            using (KNMRTSER cliente = Conectar(servidor))
            {
                Ejecutar(cliente, "CREATE TABLE CONSULTA (ID, NOMBRE); INSERT INTO CONSULTA VALUES (1, 'uno'), (2, 'dos')");
                object datos;
                string error;

                // Two rows of two columns flatten, row by row, into four values, and the row count
                // is returned. SQLite integers come back as long, hence 1L.
                Assert.Equal(2, cliente.EjecutarSQL(new object[] { "SELECT ID, NOMBRE FROM CONSULTA WHERE ID >= @p1 ORDER BY ID", 1 }, out datos, out error));
                Assert.Equal(new object[] { 1L, "uno", 2L, "dos" }, datos);
                Assert.Equal(-1, cliente.EjecutarSQL(new object[] { "SELECT * FROM NINGUNA" }, out datos, out error));
                Assert.Contains("no such table: NINGUNA", error);
            }
        }

        [Fact]
        public void Generic_devuelve_sus_datos()
        {
            using (KNMRTSER cliente = Conectar(servidor))
            {
                object datos;
                Assert.Equal(2, cliente.Generic(new object[] { "a", "b" }, out datos));
                Assert.Equal(new object[] { "a", "b" }, datos);
            }
        }

        [Fact]
        public void BuscarFechaServidor_devuelve_la_fecha()
        {
            using (KNMRTSER cliente = Conectar(servidor))
            {
                // Client and server share one machine's clock, so a minute either way absorbs the
                // call time.
                Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ActualizarSalidas_y_AsignaEmpresa_llegan_al_servidor()
        {
            using (KNMRTSER cliente = Conectar(servidor))
            {
                cliente.ActualizarSalidas("NM001");
                cliente.AsignaEmpresa(new object[] { "EMP01", "1" });

                // COUNT(*) comes back as long. Registrar joins the data of a call with tabs, so
                // the two values of AsignaEmpresa are stored as "EMP01\t1".
                Assert.Equal(new object[] { 1L }, Ejecutar(cliente, "SELECT COUNT(*) FROM LLAMADAS WHERE OPERACION = @p1 AND DATOS = @p2", "ActualizarSalidas", "NM001"));
                Assert.Equal(new object[] { 1L }, Ejecutar(cliente, "SELECT COUNT(*) FROM LLAMADAS WHERE OPERACION = @p1 AND DATOS = @p2", "AsignaEmpresa", "EMP01\t1"));
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_devuelve_una_ruta_por_programa()
        {
            using (KNMRTSER cliente = Conectar(servidor))
            {
                object datos;
                cliente.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "-p", "A", "ana", out datos);
                Assert.Equal(new object[] { "NM001.exe -p", "NM002.exe -p" }, datos);
            }
        }

        [Fact]
        public void GenerarRMT_devuelve_el_resultado()
        {
            using (KNMRTSER cliente = Conectar(servidor))
            {
                Assert.Equal(3, cliente.GenerarRMT(new object[] { "2026", "12", "01" }));
            }
        }

        [Fact]
        public void Dispose_cierra_el_canal()
        {
            // Not in a using block, because Dispose is the call under test. Any later call on the
            // closed channel is expected to throw.
            KNMRTSER cliente = Conectar(servidor);
            cliente.Dispose();
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }
    }
}
