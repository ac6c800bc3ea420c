// Plays the client program's part: creates ServerBridge as the client would create the COM
// class, logs in and calls each job once. Arguments: host:port service user password.
using System;
using System.Linq;
using KNmFbl1nBD;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Formats a value for the console, recursing into object arrays so nested results stay
        /// readable: new object[] { 1, new object[] { "a", null } } gives "{1, {a, }}", because
        /// Convert.ToString turns null into an empty string.
        /// </summary>
        private static string Texto(object pValor)
        {
            object[] vArreglo = pValor as object[];
            return vArreglo == null ? Convert.ToString(pValor) : "{" + string.Join(", ", vArreglo.Select(Texto)) + "}";
        }

        public static int Main(string[] args)
        {
            ServerBridge vBridge = new ServerBridge();
            // args[0] is host:port and args[1] the service name; with fewer than four arguments
            // the run ends with an IndexOutOfRangeException here or at the login.
            vBridge.Set_Appserver(args[0], args[1]);

            object vDataOut;
            string vError;
            int vLogin = vBridge.ProgramLogin(new object[] { args[2], args[3] }, out vDataOut, out vError);
            Console.WriteLine("ProgramLogin: " + vLogin + " " + Texto(vDataOut) + " " + vError);
            if (vLogin != 0)
            {
                vBridge.Dispose();
                return 1;
            }

            vBridge.AsignaEmpresa(new object[] { "01" });
            Console.WriteLine("AsignaEmpresa: hecho");
            vBridge.ActualizarSalidas("NOMINA");
            Console.WriteLine("ActualizarSalidas: hecho");
            Console.WriteLine("GenerarRMT: " + vBridge.GenerarRMT(new object[] { "rmt1", "rmt2", "rmt3" }));
            Console.WriteLine("Generic: " + vBridge.Generic(new object[] { "consulta", 7 }, out vDataOut) + " " + Texto(vDataOut));
            Console.WriteLine("BuscarFechaServidor: " + vBridge.BuscarFechaServidor());
            // The user code sent is args[2], the same user that logged in.
            vBridge.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTAB" }, "", "A", args[2], out vDataOut);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(vDataOut));
            Console.WriteLine("EjecutarSQL: " + vBridge.EjecutarSQL(new object[] { "SELECT nombre FROM empleados" }, out vDataOut, out vError) + " " + Texto(vDataOut));

            int vCuenta;
            // vOwner is passed by ref to each AS_ call, so whatever one call leaves in it is what
            // the next call sends; after AS_Execute it holds the text printed below.
            object vOwner = "";
            object vDelta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            Console.WriteLine("AS_ApplyUpdates: " + vBridge.AS_ApplyUpdates("empleados", vDelta, 0, out vCuenta, ref vOwner) + " errores " + vCuenta);
            // The tests expect a DBNull.Value given as Params to come back from AS_GetRecords as
            // an empty string.
            object vParams = DBNull.Value;
            Console.WriteLine("AS_GetRecords: " + Texto(vBridge.AS_GetRecords("empleados", -1, out vCuenta, 0, null, ref vParams, ref vOwner)) + " filas " + vCuenta);
            Console.WriteLine("AS_GetProviderNames: " + vBridge.AS_GetProviderNames());
            Console.WriteLine("AS_GetParams: " + Texto(vBridge.AS_GetParams("empleados", ref vOwner)));
            Console.WriteLine("AS_RowRequest: " + Texto(vBridge.AS_RowRequest("empleados", new object[] { 1 }, 1, ref vOwner)));
            Console.WriteLine("AS_DataRequest: " + Texto(vBridge.AS_DataRequest("empleados", new object[] { "dato" })));
            vParams = "";
            vBridge.AS_Execute("empleados", "DELETE FROM empleados WHERE id = 2", ref vParams, ref vOwner);
            Console.WriteLine("AS_Execute: " + vOwner);

            vBridge.Dispose();
            return 0;
        }
    }
}
