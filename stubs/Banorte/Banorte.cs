// Sustituto del SDK PinPad de Banorte, del pinpad Vx820 y del servicio Payworks de Banorte.
// Escrito a partir de las llamadas de JalriRo, no del código de Banorte: solo los miembros que Funciones llama.
// Una instalación real referencia el ensamblado del SDK de Banorte en lugar de este.
using System;
using System.Collections;
using System.Globalization;

namespace Banorte
{
    public class BanorteException : Exception
    {
        public BanorteException(string mensaje) : base(mensaje)
        {
        }
    }

    public class API
    {
        /// <summary>
        /// Pone en "VERSION" la version de este ensamblado
        /// </summary>
        public static void getVersion(Hashtable salida)
        {
            salida["VERSION"] = typeof(API).Assembly.GetName().Version.ToString();
        }
    }
}

namespace Banorte.PinPad
{
    public abstract class PinPad
    {
        // Un solo pinpad conectado al equipo: su estado es uno para todo el proceso
        static string puerto;//null mientras el dispositivo no esta preparado
        protected static bool llaveMaestra;
        static bool transaccionAbierta;
        static readonly Random aleatorio = new Random();

        /// <summary>
        /// Lee un parametro como texto, sea string o int
        /// </summary>
        protected static string texto(Hashtable parametros, string nombre)
        {
            return Convert.ToString(parametros?[nombre], CultureInfo.InvariantCulture);
        }
        protected static void verificarPreparado()
        {
            if (puerto == null)
                throw new BanorteException("El dispositivo no está preparado");
        }
        public void prepareDevice(Hashtable parametros)
        {
            if (string.IsNullOrEmpty(texto(parametros, "PUERTO")))
                throw new BanorteException("Falta el parámetro PUERTO");
            puerto = texto(parametros, "PUERTO");
        }
        public void releaseDevice()
        {
            verificarPreparado();
            puerto = null;
            llaveMaestra = false;
            transaccionAbierta = false;
        }
        public void startTransaction()
        {
            verificarPreparado();
            transaccionAbierta = true;
        }
        public void endTransaction()
        {
            verificarPreparado();
            if (!transaccionAbierta)
                throw new BanorteException("No hay una transacción abierta");
            transaccionAbierta = false;
        }
        /// <summary>
        /// La pantalla del pinpad: una linea en la salida estandar
        /// </summary>
        public void displayText(string texto)
        {
            verificarPreparado();
            Console.WriteLine("[Pinpad " + puerto + "] " + texto);
        }
        public void processTransaction(Hashtable entrada, Hashtable salida)
        {
            verificarPreparado();
            if (!transaccionAbierta)
                throw new BanorteException("No hay una transacción abierta");
            if (!llaveMaestra)
                throw new BanorteException("El pinpad no tiene llave maestra");
            decimal monto;
            if (!decimal.TryParse(texto(entrada, "MONTO"), NumberStyles.Number, CultureInfo.InvariantCulture, out monto) || monto <= 0)
                throw new BanorteException("MONTO debe ser un número mayor a 0");
            // VX820_TARJETA es la tarjeta que se presenta al pinpad; otra que no sea de chip se desliza
            string tarjeta = Environment.GetEnvironmentVariable("VX820_TARJETA");
            if (tarjeta == "CHIP_DECLINADA")
            {
                salida["DECLINADA_CHIP"] = "1";
                return;
            }
            if (tarjeta == "CHIP")
                salida["DECLINADA_CHIP"] = "0";
            // Los modos de prueba de Payworks
            string modo = texto(entrada, "MODO");
            if (modo == "AUT")
            {
                salida["RESULTADO_PAYW"] = "A";
                salida["CODIGO_AUT"] = aleatorio.Next(1000000).ToString("D6");
            }
            else if (modo == "DEC")
                salida["RESULTADO_PAYW"] = "D";
            else
                throw new BanorteException("El modo " + modo + " requiere el servicio Payworks de Banorte, que no está disponible");
        }
    }

    public abstract class PinPadSegura : PinPad
    {
        public void getInformation(Hashtable salida)
        {
            verificarPreparado();
            salida["NUMERO_SERIE"] = Vx820Segura.NUMERO_SERIE;
        }
        /// <summary>
        /// Pide la llave maestra a Banorte con las credenciales de Payworks del comercio
        /// </summary>
        public void updateMasterKey(Hashtable parametros)
        {
            verificarPreparado();
            foreach (string nombre in new[] { "ID_AFILIACION", "USUARIO", "CLAVE_USR" })
                if (string.IsNullOrEmpty(texto(parametros, nombre)))
                    throw new BanorteException("Falta el parámetro " + nombre);
            llaveMaestra = true;
        }
    }

    public class Vx820Segura : PinPadSegura
    {
        public const string NUMERO_SERIE = "VX820-SUSTITUTO-0001";

        /// <summary>
        /// El idioma no cambia nada: las llaves de salida van siempre en español
        /// </summary>
        public Vx820Segura(string idioma)
        {
        }
    }
}
