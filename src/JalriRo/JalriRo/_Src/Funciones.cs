using System;
using System.Collections;
using Banorte;
using Banorte.PinPad;


namespace JalriRo
{
    /// <summary>
    /// Wraps two device objects behind bool-returning calls. Results come back through getLastExito
    /// and getLastError, and both are overwritten by the next call. Most methods catch only
    /// BanorteException, so any other exception reaches the caller.
    /// </summary>
    public class Funciones
    {
        PinPad pinpad;
        PinPadSegura pinpadsegura;
        string error;
        string exito;
        Hashtable parametrosTransaccion;//mantiene parametros para envios
        Hashtable SalidaTransaccion;//mantiene los valores de salida de las transacciones
        public Funciones()
        {
            try
            {
                // pinpad and pinpadsegura are separate instances. If this constructor throws, both
                // stay null and every later call fails with NullReferenceException, so check
                // getLastError right after construction.
                pinpad = new Banorte.PinPad.Vx820Segura("ES");//objeto para transacciones de pos
                pinpadsegura = new Banorte.PinPad.Vx820Segura("ES");//objeto para PinPadSegura
                exito = "Inicializando";
            }
            catch (Banorte.BanorteException bex)
            {
                error = "Falla al iniciar el pinpad: " + bex.Message;
            }
        }
        /// <summary>
        /// Llama por primera la preparacion de la pinpad antes de iniciar las transacciones
        /// </summary>
        /// <returns>true cuando se realiza la operación de manera correcta, false cuando ocurre
        /// una falla a lo largo del procedimiento</returns>
        public bool inicializarPinPad()
        {
            // Only exito is reset here. error keeps any earlier failure, so read it only after a
            // false return.
            exito = "";
            try
            {
                // parametrosTransaccion is null until iniciarParametrosTransaccion runs, and
                // whatever it holds at this point is passed to the device.
                pinpad.prepareDevice(parametrosTransaccion);
                exito = "PinPad Preparada";
                return true;
            }
            catch (Banorte.BanorteException bex)
            {
                error = "Falla al iniciar el pinpad: " + bex.Message;
                return false;
            }
        }
        /// <summary>
        /// Libera el dispositivo para otras acciones
        /// </summary>
        /// <returns>true cuando se realiza la operación de manera correcta, false cuando ocurre
        /// una falla a lo largo del procedimiento</returns>
        public bool finalizarPinPad()
        {
            exito = "";
            try
            {
                pinpad.releaseDevice();
                return true;
            }
            catch (Banorte.BanorteException bex)
            {
                error = "Incapaz de liberar el dispositivo: " + bex.Message;
                return false;
            }
        }
        /// <summary>
        /// Marca el inicio de la transaccion antes de un exito o una falla
        /// </summary>
        /// <returns>true cuando se realiza la operación de manera correcta, false cuando ocurre
        /// una falla a lo largo del procedimiento</returns>
        public bool iniciarTransaccion()
        {
            exito = "";
            try
            {
                pinpad.startTransaction();
                return true;
            }
            catch (Banorte.BanorteException bex)
            {
                error = "Falla al iniciar transacción: " + bex.Message;
                return false;
            }
        }
        /// <summary>
        /// Marca el final de la transaccion antes de un exito o una falla
        /// </summary>
        /// <returns>true cuando se realiza la operación de manera correcta, false cuando ocurre
        /// una falla a lo largo del procedimiento</returns>
        public bool finalizarTransaccion()
        {
            exito = "";
            try
            {
                pinpad.endTransaction();
                return true;
            }
            catch (Banorte.BanorteException bex)
            {
                error = "Falla al terminar transacción: " + bex.Message;
                return false;
            }
        }
        /// <summary>
        /// Devuelve la información de la pinpad
        /// </summary>
        /// <returns>true cuando se realiza la operación de manera correcta, false cuando ocurre
        /// una falla a lo largo del procedimiento</returns>
        public bool obtenerInformacion()
        {
            Hashtable ret = new Hashtable();
            try
            {
                pinpadsegura.getInformation(ret);
                // This replaces the output of the last transaction, so read any transaction values
                // before calling this.
                SalidaTransaccion = ret;
                // On success exito holds the serial number, not a status text. It is null if the
                // device returned no NUMERO_SERIE.
                exito = (string)ret["NUMERO_SERIE"];   
                return true;
            }
            catch (Banorte.BanorteException bex)
            {
                error = "Falla al obtener info: " + bex.Message;
                return false;
            }
        }
        public bool cargarLlave(){
            exito = "";error="";
            try
            {
                // The key is loaded through pinpadsegura using the same parameter table as
                // transactions. Fill it with the key parameters first.
                pinpadsegura.updateMasterKey(parametrosTransaccion);
                return true;
            }
           catch( Banorte.BanorteException bex){
               error = "Falla al cargar llave: "+bex.Message;
               return false;
           }
        }
        /// <summary>
        /// Inicia los parámetros para la transaccion
        /// </summary>
        public void iniciarParametrosTransaccion()
        {
            // This discards any earlier parameters. Call it before each set of agregarParametro
            // calls, because those throw NullReferenceException on a null table.
            parametrosTransaccion = new Hashtable();
        }
        /// <summary>
        /// Regresa un parametro de la transaccion
        /// </summary>
        /// <returns>string val</returns>
        public string getParametroSalidaTransaccion(string nombre)
        {
            error = "";
            try
            {
                // A missing name returns null, not "". Before any transaction or
                // obtenerInformacion has run, SalidaTransaccion is null and this throws
                // NullReferenceException.
                return (string)SalidaTransaccion[nombre];
            }
            catch (Banorte.BanorteException bex)
            {
                error = bex.Message;
                return "";
            }
        }
        /// <summary>
        /// Convierte los valores de la salida de la transaccion en un string
        /// </summary>
        /// <returns>string val</returns>
        public string toStringTransaccion()
        {
            string str = "";
            foreach (DictionaryEntry tupla in SalidaTransaccion)
            {
                // Each entry becomes one line, e.g. "[CODIGO_AUT,123456]\n". Hashtable order is
                // not fixed.
                str = str + "["+tupla.Key+","+tupla.Value+"]\n"; 
            }
            return str;
        }
        /// <summary>
        /// Agrega un valor tipo int para el funcionamiento de Banorte
        /// </summary>
        public void agregarParametroTransaccionInt(string nombre, int valor)
        {
            // Hashtable.Add throws ArgumentException if the name is already present. To repeat a
            // name, reset the table first.
            parametrosTransaccion.Add(nombre, valor);
        }
        /// <summary>
        /// Agrega un valor tipo string para el funcionamiento de Banorte
        /// </summary>
        public void agregarParametroTransaccion(string nombre, string valor)
        {
            parametrosTransaccion.Add(nombre, valor);
        }
        /// <summary>
        /// Procesa la información de entrada como "Entrada" y los salida como "Entrada"
        /// </summary>
        /// <returns>true cuando se realiza la operación de manera correcta, false cuando ocurre
        /// una falla a lo largo del procedimiento</returns>
        public bool procesarTransacction()
        {
            Hashtable parametrosSalida = new Hashtable();
            exito = "";
            error = "";
            try
            {
                pinpad.processTransaction(parametrosTransaccion, parametrosSalida);
                // This is stored before the result is inspected, so getParametroSalidaTransaccion
                // also works after a decline.
                SalidaTransaccion = parametrosSalida;
                // RESULTADO_PAYW must be present. If it is null, Equals throws
                // NullReferenceException, which the catch below does not handle.
                string RESPONSE = (string)parametrosSalida["RESULTADO_PAYW"];
                string mensajeExito; string mensaje;
                string declinadaChip = (string)parametrosSalida["DECLINADA_CHIP"];
                if( declinadaChip != null){
                    // For an offline chip decline, exito and error are both left empty. Only the
                    // device text tells it apart.
                    if (declinadaChip.Equals("1"))
                    {
                        
                        this.despliegaTexto("Declinada Offline");
                        return true;
                    }
                    // true means the device answered, not that the sale was approved. Approval
                    // sets exito to CODIGO_AUT, and a decline sets error.
                    if (RESPONSE.Equals("A"))
                    {
                        mensajeExito = (string)parametrosSalida["CODIGO_AUT"];
                        mensaje = "Aprobada: " + mensajeExito;
                        exito = mensajeExito;
                        // If this display fails, error is overwritten even though the sale was
                        // approved and exito is set.
                        this.despliegaTexto(mensaje);
                        return true;
                    }
                    else
                    {
                        error = "Transacción declinada";
                        mensaje = "Declinada";
                        this.despliegaTexto(mensaje);
                        return true;
                    }
                }
                else
                {
                    if (RESPONSE.Equals("A"))
                    {
                        mensajeExito = (string)parametrosSalida["CODIGO_AUT"];
                        mensaje = "Aprobada: " + mensajeExito;
                        exito = mensajeExito;
                        this.despliegaTexto(mensaje);
                        return true;
                    }
                    else
                    {
                        error = "Transacción declinada";
                        mensaje = "Declinada";
                        this.despliegaTexto(mensaje);
                        return true;
                    }
                }
            }    
            catch (Banorte.BanorteException bex)
            {
                
                error = "Falla al procesar transacción: " + bex.Message;
                return false;
            }
        }
        /// <summary>
        /// Despliega un texto por pinpad
        /// </summary>
        /// <returns>true cuando se realiza la operación de manera correcta, false cuando ocurre
        /// una falla a lo largo del procedimiento</returns>

        public bool despliegaTexto(string mensaje)
        {
            try
            {
                pinpad.displayText(mensaje);
                return true;
            }
            catch (Banorte.BanorteException bex)
            {
                error = "Falla al imprimir mensaje: " + bex.Message;
                return false;
            }
        }
        /// <summary>
        /// obtener el ultimo mensaje de exito optenido
        /// </summary>
        /// <returns>string con el ultimo mensaje de exito</returns>
        public string getLastExito()
        {
            return exito;
        }
        /// <summary>
        /// obtener el ultimo mensaje de error optenido
        /// </summary>
        /// <returns>string con el ultimo mensaje de error</returns>
        public string getLastError()
        {
            return error;
        }

        public bool getVersion()
        {
            Hashtable ret = new Hashtable();
            try
            {
                // This is a static API call, so it needs neither device object and can run before
                // inicializarPinPad.
                API.getVersion(ret);
                exito = (string)ret["VERSION"];
                return true;
                
            }
            catch (Banorte.BanorteException bex)
            {
                error = "Falla al procesar transacción: " + bex.Message;
                return false;
            }
            
        }
    }
}
