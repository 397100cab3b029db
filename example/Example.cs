// Does a COM client's part: creates KNmIcoms, points it at an application server, logs in and
// calls each job once, printing what each returns.
using System;
using KNmIcomsBD;

/// <summary>
/// Exit code 1 on a refused login, before any of the calls that need a logged-in session.
/// </summary>
static class Example
{
    /// <summary>
    /// Formats an object[] as "{ a, b }" and any other value with Convert.ToString, which turns
    /// null into "". Out values can then be printed whatever shape they come back in.
    /// </summary>
    static string Text(object value)
    {
        object[] array = value as object[];
        return array == null ? Convert.ToString(value) : "{ " + string.Join(", ", array) + " }";
    }

    static int Main(string[] args)
    {
        KNmIcoms knm = new KNmIcoms();
        // Both variables are the same object, since KNmIcoms implements IKNmIcoms for the jobs and
        // Midas.IAppServer for the provider calls.
        IKNmIcoms client = knm;
        Midas.IAppServer appServer = knm;
        object output, ownerData = "owner";
        string error;
        int count;

        // args[0] and args[1] are the server's host and port, set before any other call as the
        // tests also do. args[2] is the user name that logs in.
        client.Set_Appserver(args[0], args[1]);
        int login = client.ProgramLogin(new object[] { args[2], "password" }, out output, out error);
        Console.WriteLine("ProgramLogin: " + login + " " + Text(output) + " " + error);
        if (login != 0)
            return 1;

        Console.WriteLine("Generic: " + client.Generic(new object[] { "report", 7 }, out output) + " " + Text(output));
        Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
        client.ActualizarSalidas("PROG01");
        Console.WriteLine("ActualizarSalidas: done");
        client.BuscarPathProgramaArreglo(new object[] { "PROG01", "PROG02" }, "-p", "ADMIN", args[2], out output);
        Console.WriteLine("BuscarPathProgramaArreglo: " + Text(output));
        Console.WriteLine("GenerarRMT: " + client.GenerarRMT(new object[] { "2026", "12", "RMT" }));
        client.AsignaEmpresa(new object[] { "EMP01", "Main company" });
        Console.WriteLine("AsignaEmpresa: done");
        int sql = client.EjecutarSQL(new object[] { "SELECT 1", "param" }, out output, out error);
        Console.WriteLine("EjecutarSQL: " + sql + " " + Text(output) + " " + error);

        // Declared as object so it can be passed by ref as Params, which Midas.IAppServer types as
        // ref object. It is reused below as a plain string for AS_Execute.
        object parameters = new object[] { "p1", "p2" };
        Console.WriteLine("AS_GetRecords: " + appServer.AS_GetRecords("Clients", -1, out count, 0, "SELECT * FROM clients", ref parameters, ref ownerData) + " records " + count);
        Console.WriteLine("AS_DataRequest: " + appServer.AS_DataRequest("Clients", new object[] { "a", "b" }));
        Console.WriteLine("AS_RowRequest: " + appServer.AS_RowRequest("Clients", "row 1", 1, ref ownerData));
        Console.WriteLine("AS_ApplyUpdates: " + Text(appServer.AS_ApplyUpdates("Clients", "delta", 0, out count, ref ownerData)) + " errors " + count);
        parameters = "id=5";
        appServer.AS_Execute("Orders", "DELETE FROM orders WHERE id = :id", ref parameters, ref ownerData);
        Console.WriteLine("AS_GetParams: " + appServer.AS_GetParams("Orders", ref ownerData));
        Console.WriteLine("AS_GetProviderNames: " + appServer.AS_GetProviderNames());
        // After Dispose the channel is closed, and the tests show a later call on it throws a
        // COMException, so nothing but the print follows.
        knm.Dispose();
        Console.WriteLine("Dispose: done");
        return 0;
    }
}
