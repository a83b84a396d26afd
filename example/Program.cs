/*
 * Drives KFdCurso against a running application server and prints what each of a series of its
 * members returns. Main takes host, port and user from the arguments, names the server, logs in,
 * then calls the members in a fixed order on one KFdCurso instance. The ref variables owner and
 * prms are shared from call to call. Print and Show only turn the answers into text, and Show
 * recurses into arrays.
 */
using System;
using System.Linq;

using KFdCursoBD;

namespace Example
{
    /// <summary>
    /// Does a COM client's part: connects, logs in, calls every member once and prints what comes
    /// back. Arguments: host, port and user; localhost, 8735 and a sample user when missing.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Each argument falls back on its own, so "app1" alone gives host app1 with port 8735
            // and the default user.
            string host = args.Length > 0 ? args[0] : "localhost";
            string port = args.Length > 1 ? args[1] : "8735";
            string user = args.Length > 2 ? args[2] : "usuario";
            // The using block disposes curso after the last call; the tests expect a disposed
            // KFdCurso to fail further calls.
            using (var curso = new KFdCurso())
            {
                // owner and prms are passed by ref below, so they must be assigned object
                // variables rather than literals.
                object dataOut, owner = "propietario", prms = "parametro";
                string error;
                int count;
                // Names the server before the first remote call, the same order the tests follow.
                curso.Set_Appserver(host, port);
                // The tests expect 0 with the server's output on success, and 1 with error text
                // for a refused user.
                Print("ProgramLogin", curso.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error), dataOut, error);
                Print("Generic", curso.Generic(new object[] { "consulta", 1 }, out dataOut), dataOut);
                Print("BuscarFechaServidor", curso.BuscarFechaServidor());
                curso.ActualizarSalidas("PROG01");
                Print("ActualizarSalidas", "done");
                curso.BuscarPathProgramaArreglo(new object[] { "PROG01", "PROG02" }, "params", "A", user, out dataOut);
                Print("BuscarPathProgramaArreglo", dataOut);
                Print("GenerarRMT", curso.GenerarRMT(new object[] { "RMT", 2026 }));
                curso.AsignaEmpresa(new object[] { "EMP01" });
                Print("AsignaEmpresa", "done");
                Print("EjecutarSQL", curso.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error), dataOut, error);
                // Prints count and prms after the call, since both are written back through out
                // and ref.
                Print("AS_GetRecords", curso.AS_GetRecords("proveedor", -1, out count, 0, "SELECT * FROM EMPLEADOS", ref prms, ref owner), count, prms);
                Print("AS_ApplyUpdates", curso.AS_ApplyUpdates("proveedor", new byte[] { 1, 2, 3 }, 0, out count, ref owner), count);
                Print("AS_DataRequest", curso.AS_DataRequest("proveedor", new object[] { "dato", 7 }));
                Print("AS_GetProviderNames", curso.AS_GetProviderNames());
                Print("AS_GetParams", curso.AS_GetParams("proveedor", ref owner), owner);
                Print("AS_RowRequest", curso.AS_RowRequest("proveedor", "fila", 1, ref owner), owner);
                // AS_GetRecords can rewrite prms through its ref parameter (the tests expect an
                // empty string back), so AS_Execute gets the original value again.
                prms = "parametro";
                curso.AS_Execute("proveedor", "UPDATE EMPLEADOS SET ACTIVO = 1", ref prms, ref owner);
                Print("AS_Execute", prms, owner);
            }
        }

        static void Print(string member, params object[] answers)
        {
            // A call with no answers still prints its name, as "AS_GetProviderNames -> " followed
            // by the single returned value.
            Console.WriteLine(member + " -> " + string.Join(", ", answers.Select(Show)));
        }

        static string Show(object value)
        {
            // Arrays print element by element, so an object[] holding a byte[] shows as nested
            // brackets.
            if (value is Array)
                return "[" + string.Join(", ", ((Array)value).Cast<object>().Select(Show)) + "]";
            if (value is DBNull)
                return "DBNull";
            // Quotes set strings apart from numbers, so "1" prints as "1" in quotes while 1 prints
            // bare.
            return value == null ? "null" : value is string ? "\"" + value + "\"" : value.ToString();
        }
    }
}
