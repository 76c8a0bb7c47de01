using System.Runtime.InteropServices;
using Xunit;

namespace KNMRTSERBD.Tests
{
    public class ConexionPerdidaTests
    {
        [Fact]
        public void Reconecta_y_repite_el_login_solo_donde_reintenta()
        {
            using (Servidor servidor = new Servidor())
            {
                KNMRTSER cliente = KNMRTSERTests.Conectar(servidor);
                object parametros = null;
                object propietario = null;
                int filas;
                servidor.Reiniciar();
                Assert.Equal("1", cliente.AS_GetRecords("LLAMADAS", -1, out filas, 0, "SELECT 1", ref parametros, ref propietario));

                servidor.Reiniciar();
                object datos;
                // Generic, after the second restart, is expected to give the timeout text rather
                // than be retried.
                COMException e = Assert.Throws<COMException>(() => cliente.Generic(new object[] { "a" }, out datos));
                Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
            }
        }

        [Fact]
        public void Tras_un_tiempo_agotado_no_reenvia_EjecutarSQL_ni_AS_ApplyUpdates()
        {
            using (Servidor servidor = new Servidor())
            {
                KNMRTSER sql = KNMRTSERTests.Conectar(servidor);
                KNMRTSER proveedor = KNMRTSERTests.Conectar(servidor);
                object datos;
                string error;
                int errores;
                object propietario = null;
                // Mono reports the first call on a channel to a restarted server as a timeout.
                servidor.Reiniciar();

                // Both calls write to LLAMADAS, and the test expects each to throw the timeout
                // text instead of being sent again.
                COMException e = Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "INSERT INTO LLAMADAS VALUES ('a', 'b')" }, out datos, out error));
                Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
                e = Assert.Throws<COMException>(() => proveedor.AS_ApplyUpdates("LLAMADAS", "INSERT INTO LLAMADAS VALUES ('a', 'b')", 0, out errores, ref propietario));
                Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
            }
        }
    }
}
