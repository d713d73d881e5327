// Does the part of a desktop client program that would create KNmPastrBD.KNmPastr through COM:
// connects, logs in, calls every member once and prints each result.
// Usage: mono Example.exe [host] [port]   (default 127.0.0.1 8090, the stand-in's default)
using System;
using KNmPastrBD;

class Program
{
    /// <summary>
    /// Object arrays are shown as bracketed, comma-joined lists of their elements, each formatted
    /// the same way, so nested arrays nest brackets. A byte array is not an object array, so it
    /// reaches the second check and prints as hex pairs: {1, 2, 3} gives "bytes 01-02-03". Null and
    /// DBNull get their own names so an empty reply can be told apart from DBNull.
    /// </summary>
    static string Show(object value)
    {
        var list = value as object[];
        var bytes = value as byte[];
        if (list != null) return "[" + string.Join(", ", Array.ConvertAll(list, Show)) + "]";
        if (bytes != null) return "bytes " + BitConverter.ToString(bytes);
        return value == null ? "null" : value is DBNull ? "DBNull" : value.ToString();
    }

    static void Main(string[] args)
    {
        var pastr = new KNmPastr();
        pastr.Set_Appserver(args.Length > 0 ? args[0] : "127.0.0.1", args.Length > 1 ? args[1] : "8090");
        object dataOut, ownerData = "";
        string error;
        // A login with an empty user name is tried first, so the output shows a refused login's
        // code and error text before the real login.
        int code = pastr.ProgramLogin(new object[] { "", "" }, out dataOut, out error);
        Console.WriteLine("ProgramLogin (no user): " + code + " " + error);
        code = pastr.ProgramLogin(new object[] { "ana", "secreta" }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + code + " " + Show(dataOut));

        int errors, recsOut;
        // MaxErrors is 0; the error count comes back through the out parameter.
        object result = pastr.AS_ApplyUpdates("clientes", new byte[] { 1, 2, 3 }, 0, out errors, ref ownerData);
        Console.WriteLine("AS_ApplyUpdates: " + Show(result) + ", errors " + errors);
        object recordParams = "Bogota";
        // Count -1 and Options 0 are passed; recordParams goes by ref, so the call may replace it.
        object records = pastr.AS_GetRecords("clientes", -1, out recsOut, 0, "select * from clientes", ref recordParams, ref ownerData);
        Console.WriteLine("AS_GetRecords: " + Show(records) + ", RecsOut " + recsOut);
        Console.WriteLine("AS_GetProviderNames: " + Show(pastr.AS_GetProviderNames()));
        object parameters = "ciudad=Bogota";
        pastr.AS_Execute("clientes", "update clientes", ref parameters, ref ownerData);
        Console.WriteLine("AS_Execute: OwnerData " + Show(ownerData));
        Console.WriteLine("AS_GetParams: " + Show(pastr.AS_GetParams("clientes", ref ownerData)));
        Console.WriteLine("AS_RowRequest: " + Show(pastr.AS_RowRequest("clientes", new byte[] { 7 }, 1, ref ownerData)));
        Console.WriteLine("AS_DataRequest: " + Show(pastr.AS_DataRequest("clientes", new object[] { "a", 1 })));

        code = pastr.Generic(new object[] { "consulta", 42 }, out dataOut);
        Console.WriteLine("Generic: " + code + " " + Show(dataOut));
        Console.WriteLine("BuscarFechaServidor: " + pastr.BuscarFechaServidor());
        pastr.ActualizarSalidas("NM001");
        Console.WriteLine("ActualizarSalidas: done");
        // The program codes go as an array, followed by empty params, user type "A" and the user
        // code; the results come back in dataOut.
        pastr.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "A", "ana", out dataOut);
        Console.WriteLine("BuscarPathProgramaArreglo: " + Show(dataOut));
        Console.WriteLine("GenerarRMT: " + pastr.GenerarRMT(new object[] { "2026", "12" }));
        pastr.AsignaEmpresa(new object[] { "420" });
        Console.WriteLine("AsignaEmpresa: done");
        code = pastr.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error);
        Console.WriteLine("EjecutarSQL: " + code + " " + Show(dataOut));
        // Dispose comes last: the tests show that any call after it fails with an
        // ObjectDisposedException inside a COMException.
        pastr.Dispose();
        Console.WriteLine("Dispose: done");
    }
}
