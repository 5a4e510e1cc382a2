/*
 * Turns each NAME=value argument into a transaction parameter, then runs the pinpad steps in a
 * fixed order from device start to release, printing OK or FALLA with the last message for each
 * step.
 */
using System;
using JalriRo;

namespace Ejemplo
{
    /// <summary>
    /// Hace la parte de un punto de venta: cada argumento NOMBRE=valor es un parámetro de la transacción
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            Funciones funciones = new Funciones();
            funciones.iniciarParametrosTransaccion();
            foreach (string argumento in args)
            {
                // A limit of 2 keeps any later '=' inside the value, so "REF=a=b" gives the name
                // "REF" and the value "a=b".
                string[] parametro = argumento.Split('=', 2);
                funciones.agregarParametroTransaccion(parametro[0], parametro[1]);
            }
            (string nombre, Func<bool> paso)[] pasos =
            {
                ("inicializarPinPad", funciones.inicializarPinPad),
                ("getVersion", funciones.getVersion),
                ("obtenerInformacion", funciones.obtenerInformacion),
                ("cargarLlave", funciones.cargarLlave),
                ("iniciarTransaccion", funciones.iniciarTransaccion),
                ("procesarTransacction", funciones.procesarTransacction),
                ("finalizarTransaccion", funciones.finalizarTransaccion),
                ("finalizarPinPad", funciones.finalizarPinPad),
            };
            bool todoCorrecto = true;
            // Every step runs even after an earlier one fails, because the loop never stops early.
            foreach (var (nombre, paso) in pasos)
            {
                bool correcto = paso();
                Console.WriteLine(nombre + (correcto ? " OK " + funciones.getLastExito() : " FALLA " + funciones.getLastError()));
                if (correcto && nombre == "procesarTransacction")
                    Console.Write(funciones.toStringTransaccion());
                todoCorrecto &= correcto;
            }
            // The exit code is 0 only when every step returned true, and 1 otherwise.
            return todoCorrecto ? 0 : 1;
        }
    }
}
