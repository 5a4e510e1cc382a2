using System;
using System.IO;
using Xunit;

namespace JalriRo.Tests
{
    /// <summary>
    /// Llama a Funciones como un punto de venta, con el sustituto de Banorte debajo. El pinpad y VX820_TARJETA
    /// son uno para todo el proceso: cada prueba parte de un dispositivo liberado y deja todo como estaba
    /// </summary>
    public class FuncionesTests : IDisposable
    {
        readonly StringWriter pantalla = new StringWriter();//lo que muestra el pinpad
        readonly TextWriter salidaOriginal = Console.Out;

        public FuncionesTests()
        {
            // This releases the device a previous test may have left prepared. If it was already
            // released, the call returns false, and that result is ignored.
            new Funciones().finalizarPinPad();
            // Console output is captured because it is the pinpad screen that the tests check.
            Console.SetOut(pantalla);
        }

        public void Dispose()
        {
            Console.SetOut(salidaOriginal);
            // Clearing the card variable makes later tests swipe a card instead of presenting a
            // chip.
            Environment.SetEnvironmentVariable("VX820_TARJETA", null);
            new Funciones().finalizarPinPad();
        }

        /// <summary>
        /// Prepara el pinpad en COM3 con los parametros dados en pares nombre, valor
        /// </summary>
        static Funciones preparada(params string[] parametros)
        {
            Funciones funciones = new Funciones();
            funciones.iniciarParametrosTransaccion();
            funciones.agregarParametroTransaccion("PUERTO", "COM3");
            // Parameters come in name, value pairs, so an odd count throws on parametros[i + 1].
            for (int i = 0; i < parametros.Length; i += 2)
                funciones.agregarParametroTransaccion(parametros[i], parametros[i + 1]);
            Assert.True(funciones.inicializarPinPad());
            return funciones;
        }

        /// <summary>
        /// Prepara el pinpad, carga la llave y abre una transaccion
        /// </summary>
        static Funciones conTransaccion(params string[] parametros)
        {
            Funciones funciones = preparada(parametros);
            funciones.agregarParametroTransaccion("ID_AFILIACION", "1234567");
            funciones.agregarParametroTransaccion("USUARIO", "a1234567");
            funciones.agregarParametroTransaccion("CLAVE_USR", "clave");
            // A transaction can only be processed once the master key is loaded.
            Assert.True(funciones.cargarLlave());
            Assert.True(funciones.iniciarTransaccion());
            return funciones;
        }

        [Fact]
        public void inicializarPinPad_preparaElDispositivo()
        {
            Assert.Equal("PinPad Preparada", preparada().getLastExito());
        }

        [Fact]
        public void finalizarPinPad_liberaElDispositivo()
        {
            Funciones funciones = preparada();
            Assert.True(funciones.finalizarPinPad());
            // After release the device is no longer prepared, so opening a transaction fails.
            Assert.False(funciones.iniciarTransaccion());
        }

        [Fact]
        public void iniciarYFinalizarTransaccion()
        {
            Funciones funciones = preparada();
            Assert.True(funciones.iniciarTransaccion());
            Assert.True(funciones.finalizarTransaccion());
            // The transaction is already closed, so a second close fails.
            Assert.False(funciones.finalizarTransaccion());
        }

        [Fact]
        public void obtenerInformacion_daElNumeroDeSerie()
        {
            Funciones funciones = preparada();
            Assert.True(funciones.obtenerInformacion());
            Assert.Equal("VX820-SUSTITUTO-0001", funciones.getLastExito());
        }

        [Fact]
        public void cargarLlave_conLasCredenciales()
        {
            Funciones funciones = preparada("ID_AFILIACION", "1234567", "USUARIO", "a1234567", "CLAVE_USR", "clave");
            Assert.True(funciones.cargarLlave());
            // A successful call leaves getLastError empty.
            Assert.Equal("", funciones.getLastError());
        }

        [Fact]
        public void procesarTransacction_ventaAprobada()
        {
            Funciones funciones = conTransaccion("MODO", "AUT");
            // MONTO is passed as an int here and as the string "150.00" elsewhere; both are
            // accepted.
            funciones.agregarParametroTransaccionInt("MONTO", 150);
            Assert.True(funciones.procesarTransacction());
            string codigo = funciones.getParametroSalidaTransaccion("CODIGO_AUT");
            Assert.Matches("^[0-9]{6}$", codigo);
            Assert.Equal(codigo, funciones.getLastExito());
            Assert.Contains("Aprobada: " + codigo, pantalla.ToString());
            // The output is listed as one "[NAME,value]" line per output parameter.
            Assert.Contains("[RESULTADO_PAYW,A]\n", funciones.toStringTransaccion());
            Assert.True(funciones.finalizarTransaccion());
        }

        [Fact]
        public void procesarTransacction_ventaDeclinada()
        {
            Funciones funciones = conTransaccion("MODO", "DEC", "MONTO", "150.00");
            // A declined sale still returns true; the decline is reported through getLastError and
            // the screen.
            Assert.True(funciones.procesarTransacction());
            Assert.Equal("Transacción declinada", funciones.getLastError());
            Assert.EndsWith("Declinada" + Environment.NewLine, pantalla.ToString());
        }

        [Fact]
        public void procesarTransacction_conChip_aprobadaODeclinadaOffline()
        {
            Funciones funciones = conTransaccion("MODO", "AUT", "MONTO", "150.00");
            // The variable is read on each processing call, so it can change between calls on the
            // same transaction.
            Environment.SetEnvironmentVariable("VX820_TARJETA", "CHIP");
            Assert.True(funciones.procesarTransacction());
            Assert.Matches("^[0-9]{6}$", funciones.getLastExito());
            Environment.SetEnvironmentVariable("VX820_TARJETA", "CHIP_DECLINADA");
            Assert.True(funciones.procesarTransacction());
            // A chip declined offline stops before the sale is sent, so RESULTADO_PAYW is never
            // set.
            Assert.Null(funciones.getParametroSalidaTransaccion("RESULTADO_PAYW"));
            Assert.EndsWith("Declinada Offline" + Environment.NewLine, pantalla.ToString());
        }

        [Fact]
        public void procesarTransacction_sinMontoFalla()
        {
            Funciones funciones = conTransaccion("MODO", "AUT");
            // Without MONTO processing fails, and the device's error is reported after the prefix.
            Assert.False(funciones.procesarTransacction());
            Assert.StartsWith("Falla al procesar transacción: ", funciones.getLastError());
        }

        [Fact]
        public void inicializarPinPad_sinPuertoFalla()
        {
            Funciones funciones = new Funciones();
            funciones.iniciarParametrosTransaccion();
            // Without PUERTO the device cannot be prepared.
            Assert.False(funciones.inicializarPinPad());
            Assert.StartsWith("Falla al iniciar el pinpad: ", funciones.getLastError());
        }

        [Fact]
        public void sinPreparar_cadaLlamadaFallaConSuMensaje()
        {
            Funciones funciones = new Funciones();
            funciones.iniciarParametrosTransaccion();
            (Func<bool> llamada, string error)[] llamadas =
            {
                (funciones.finalizarPinPad, "Incapaz de liberar el dispositivo: "),
                (funciones.iniciarTransaccion, "Falla al iniciar transacción: "),
                (funciones.finalizarTransaccion, "Falla al terminar transacción: "),
                (funciones.obtenerInformacion, "Falla al obtener info: "),
                (funciones.cargarLlave, "Falla al cargar llave: "),
                (() => funciones.despliegaTexto("Hola"), "Falla al imprimir mensaje: "),
            };
            // Each call fails on an unprepared device with its own message prefix.
            foreach (var (llamada, error) in llamadas)
            {
                Assert.False(llamada());
                Assert.StartsWith(error, funciones.getLastError());
            }
        }

        [Fact]
        public void despliegaTexto_enElPinpad()
        {
            Assert.True(preparada().despliegaTexto("Gracias por su compra"));
            Assert.EndsWith("Gracias por su compra" + Environment.NewLine, pantalla.ToString());
        }

        [Fact]
        public void getVersion_daLaVersionDelSdk()
        {
            Funciones funciones = new Funciones();
            // getVersion works without a prepared device.
            Assert.True(funciones.getVersion());
            Assert.Equal(typeof(Banorte.API).Assembly.GetName().Version.ToString(), funciones.getLastExito());
        }
    }
}
