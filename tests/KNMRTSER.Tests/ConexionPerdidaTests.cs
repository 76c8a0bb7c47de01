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
                KNMRTSER cliente = new KNMRTSER();
                cliente.Set_Appserver("localhost:" + servidor.Puerto, "KNMRTSERWCF");
                object datos;
                string error;
                Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
                servidor.Reiniciar();
                Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
                Assert.Equal(new object[] { 1L }, datos);

                servidor.Reiniciar();
                COMException e = Assert.Throws<COMException>(() => cliente.Generic(new object[] { "a" }, out datos));
                Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
            }
        }
    }
}
