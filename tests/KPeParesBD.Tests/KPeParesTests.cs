using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using KPeParesBD;
using KPeParesWCF;
using Xunit;

namespace KPeParesBD.Tests
{
    /// <summary>
    /// xUnit builds this fixture once for KPeParesTests and hands the same instance to each test,
    /// so the whole class talks to one server.
    /// </summary>
    public class ServidorDePrueba
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, and Iniciar returns the port actually bound.
        /// Sessions close after 600 idle seconds.
        /// </summary>
        public int Puerto = Servidor.Iniciar(0, 600);
    }

    public class KPeParesTests : IClassFixture<ServidorDePrueba>
    {
        private int puerto;
        /// <summary>
        /// This is passed by ref to the AS_ calls. xUnit makes a new class instance for each test,
        /// so it starts null in each one.
        /// </summary>
        private object ownerData = null;

        public KPeParesTests(ServidorDePrueba servidor)
        {
            puerto = servidor.Puerto;
        }

        /// <summary>
        /// ADMIN logs in with kactus and any other user with pares. A failed login fails the
        /// calling test at this point.
        /// </summary>
        private static KPePares Conectar(int puerto, string usuario)
        {
            KPePares pares = new KPePares();
            pares.Set_Appserver("localhost", puerto.ToString());
            object datos;
            string error;
            Assert.Equal(0, pares.ProgramLogin(new object[] { usuario, usuario == "ADMIN" ? "kactus" : "pares" }, out datos, out error));
            return pares;
        }

        /// <summary>
        /// The first element is the SQL and the rest are the values for ?1, ?2 and onward. A
        /// nonzero result fails the test, and the rows come back as object arrays.
        /// </summary>
        private static object[] Ejecutar(KPePares pares, params object[] sql)
        {
            object filas;
            string error;
            Assert.Equal(0, pares.EjecutarSQL(sql, out filas, out error));
            return (object[])filas;
        }

        [Fact]
        public void ProgramLogin_ValidaUsuarioYClave()
        {
            using (KPePares pares = new KPePares())
            {
                pares.Set_Appserver("localhost", puerto.ToString());
                object datos;
                string error;
                // A wrong password gives 1 and the server's message. The right one gives the
                // user's code and name as an array.
                Assert.Equal(1, pares.ProgramLogin(new object[] { "ADMIN", "mala" }, out datos, out error));
                Assert.Equal("Usuario o clave no válidos", error);
                Assert.Equal(0, pares.ProgramLogin(new object[] { "ADMIN", "kactus" }, out datos, out error));
                Assert.Equal(new object[] { "ADMIN", "Administrador" }, datos);
                // A fresh self-signed certificate for CN=localhost, valid from a day ago to a day
                // ahead, which no store trusts. A second server uses it, and the same client
                // object is pointed at that server.
                CertificateRequest pedido = new CertificateRequest("CN=localhost", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                pares.Set_Appserver("localhost", Servidor.Iniciar(0, 600, pedido.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1))).ToString());
                pares.ProgramLogin(new object[] { "ADMIN", "kactus" }, out datos, out error);
                // Only the error text is checked: the login over the untrusted certificate is
                // expected to fail with a message naming the certificate.
                Assert.Contains("The X.509 certificate CN=localhost", error);
            }
        }

        [Fact]
        public void AS_GetRecords_DevuelveFilas()
        {
            using (KPePares pares = Conectar(puerto, "ADMIN"))
            {
                int recs;
                object parametros = DBNull.Value;
                // Count -1 with a null command text is expected to give all 3 rows, and the DBNull
                // parameters to come back as an empty string.
                object[] filas = (object[])pares.AS_GetRecords("EMPLEADOS", -1, out recs, 0, null, ref parametros, ref ownerData);
                Assert.Equal(3, filas.Length);
                Assert.Equal(3, recs);
                Assert.Equal("", parametros);
                // Count 1 limits the result to a single row.
                Assert.Single((object[])pares.AS_GetRecords("EMPLEADOS", 1, out recs, 0, "", ref parametros, ref ownerData));
                // A lone value rather than an array serves as the one parameter ?1, so CODIGO 2
                // selects a single name.
                parametros = 2;
                filas = (object[])pares.AS_GetRecords("EMPLEADOS", -1, out recs, 0, "SELECT NOMBRE FROM EMPLEADOS WHERE CODIGO = ?1", ref parametros, ref ownerData);
                Assert.Equal(new object[] { new object[] { "Luis Pérez" } }, filas);
                Assert.Equal("", parametros);
            }
        }

        [Fact]
        public void AS_ApplyUpdates_EscribeFilasYCuentaErrores()
        {
            using (KPePares pares = Conectar(puerto, "ADMIN"))
            {
                Ejecutar(pares, "CREATE TABLE APLICAR (CODIGO INTEGER PRIMARY KEY, NOMBRE TEXT)");
                int errores;
                // MaxErrors -1 sets no limit. When no row fails, the test expects DBNull.Value as
                // the result and an error count of 0.
                object resultado = pares.AS_ApplyUpdates("APLICAR", new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } }, -1, out errores, ref ownerData);
                Assert.Equal(DBNull.Value, resultado);
                Assert.Equal(0, errores);
                // SQLite returns integer columns as long, hence 1L and 2L.
                Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, "dos" } }, Ejecutar(pares, "SELECT * FROM APLICAR ORDER BY CODIGO"));
                // One value for a two-column table makes the insert fail. The count is 1 and the
                // result holds SQLite's message.
                resultado = pares.AS_ApplyUpdates("APLICAR", new object[] { new object[] { 3 } }, -1, out errores, ref ownerData);
                Assert.Equal(1, errores);
                Assert.Contains("2 columns but 1 values", (string)((object[])resultado)[0]);
            }
        }

        [Fact]
        public void Proveedores_NombresParametrosFilaYCuenta()
        {
            using (KPePares pares = Conectar(puerto, "ADMIN"))
            {
                // Provider names arrive as one comma-separated string, so they are split before
                // the check.
                Assert.Contains("EMPLEADOS", ((string)pares.AS_GetProviderNames()).Split(','));
                // The parameters are the provider's column names, in column order.
                Assert.Equal(new object[] { "CODIGO", "NOMBRE", "SALARIO" }, pares.AS_GetParams("EMPLEADOS", ref ownerData));
                // The row is looked up by the value of its first column, and SALARIO comes back as
                // a double.
                Assert.Equal(new object[] { 2L, "Luis Pérez", 1800000.0 }, pares.AS_RowRequest("EMPLEADOS", new object[] { 2 }, 0, ref ownerData));
                // DBNull.Value counts every row. An array of a condition and its values counts the
                // matching rows, here 2 of the 3.
                Assert.Equal(3L, pares.AS_DataRequest("EMPLEADOS", DBNull.Value));
                Assert.Equal(2L, pares.AS_DataRequest("EMPLEADOS", new object[] { "SALARIO > ?1", 2000000 }));
            }
        }

        [Fact]
        public void AS_Execute_CambiaDatosYPasaElErrorDelServidor()
        {
            using (KPePares pares = Conectar(puerto, "ADMIN"))
            {
                // An empty array is used for a statement without parameters; afterwards a single
                // string serves as ?1.
                object parametros = new object[0];
                pares.AS_Execute("", "CREATE TABLE EJECUTAR (VALOR TEXT)", ref parametros, ref ownerData);
                parametros = "hecho";
                pares.AS_Execute("EJECUTAR", "INSERT INTO EJECUTAR VALUES (?1)", ref parametros, ref ownerData);
                Assert.Equal(new object[] { new object[] { "hecho" } }, Ejecutar(pares, "SELECT VALOR FROM EJECUTAR"));
                // A SQLite error on the server is expected to reach the caller as a COMException
                // carrying SQLite's message.
                COMException error = Assert.Throws<COMException>(() => pares.AS_Execute("", "DELETE FROM NO_EXISTE", ref parametros, ref ownerData));
                Assert.Contains("no such table: NO_EXISTE", error.Message);
            }
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilasOElError()
        {
            using (KPePares pares = Conectar(puerto, "ADMIN"))
            {
                Assert.Equal(new object[] { new object[] { "Ana Gómez" } }, Ejecutar(pares, "SELECT NOMBRE FROM EMPLEADOS WHERE CODIGO = ?1", 1));
                object filas;
                string error;
                // Invalid SQL gives 1, SQLite's syntax error text and an empty row array rather
                // than an exception.
                Assert.Equal(1, pares.EjecutarSQL(new object[] { "SELEC NOMBRE" }, out filas, out error));
                Assert.Contains("syntax error", error);
                Assert.Empty((object[])filas);
            }
        }

        [Fact]
        public void Generic_DevuelveFilasYSuNumero()
        {
            using (KPePares pares = Conectar(puerto, "ADMIN"))
            {
                object filas;
                // Generic returns the row count alongside the rows. DBNull.Value as input gives 0.
                Assert.Equal(3, pares.Generic(new object[] { "SELECT CODIGO FROM EMPLEADOS" }, out filas));
                Assert.Equal(3, ((object[])filas).Length);
                Assert.Equal(0, pares.Generic(DBNull.Value, out filas));
            }
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaHora()
        {
            using (KPePares pares = Conectar(puerto, "ADMIN"))
            {
                // Server and test share one process and clock, so one minute either way is enough
                // margin.
                Assert.InRange(pares.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ActualizarSalidasAsignaEmpresaYGenerarRMT_EscribenDelUsuario()
        {
            // NOMINA is used so the rows these calls write for the session user can be found by
            // that code. GenerarRMT joins its data with a bar, so the values A and 1 are stored as
            // A|1.
            using (KPePares pares = Conectar(puerto, "NOMINA"))
            {
                pares.ActualizarSalidas("NM001");
                pares.AsignaEmpresa(new object[] { "EMP01" });
                Assert.Equal(0, pares.GenerarRMT(new object[] { "A", 1 }));
                Assert.Equal(new object[] { new object[] { "NM001" } }, Ejecutar(pares, "SELECT PROGRAMA FROM SALIDAS WHERE USUARIO = 'NOMINA'"));
                Assert.Equal(new object[] { new object[] { "EMP01" } }, Ejecutar(pares, "SELECT EMPRESA FROM USUARIOS WHERE CODIGO = 'NOMINA'"));
                Assert.Equal(new object[] { new object[] { "A|1" } }, Ejecutar(pares, "SELECT DATOS FROM RMT WHERE USUARIO = 'NOMINA'"));
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveRutasConParametros()
        {
            using (KPePares pares = Conectar(puerto, "ADMIN"))
            {
                object rutas;
                // Each code maps to its path followed by a space and the parameters. NADA has no
                // program and maps to an empty string.
                pares.BuscarPathProgramaArreglo(new object[] { "NM001", "NADA", "RH002" }, "/p", "A", "ADMIN", out rutas);
                Assert.Equal(new object[] { @"C:\Kactus\Nomina.exe /p", "", @"C:\Kactus\Personal.exe /p" }, rutas);
            }
        }

        [Fact]
        public void SesionInactiva_AvisaOConectaDeNuevo()
        {
            // A server of its own with a 2-second idle limit, so after sleeping 3 seconds the
            // server has dropped the session.
            using (KPePares pares = Conectar(Servidor.Iniciar(0, 2), "ADMIN"))
            {
                Thread.Sleep(3000);
                // The first call after the drop is expected to throw with the inactivity message,
                // and the next call to work again over a new connection.
                COMException error = Assert.Throws<COMException>(() => pares.BuscarFechaServidor());
                Assert.Contains("El tiempo de inactividad ha sido superado", error.Message);
                int recs;
                object parametros = DBNull.Value;
                Assert.Equal(3, ((object[])pares.AS_GetRecords("EMPLEADOS", -1, out recs, 0, "", ref parametros, ref ownerData)).Length);
                // After a second idle period, the test expects EjecutarSQL to succeed without any
                // exception.
                Thread.Sleep(3000);
                Assert.Single(Ejecutar(pares, "SELECT 1"));
            }
        }
    }
}
