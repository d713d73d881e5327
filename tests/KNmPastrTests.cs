/*
 * Each test drives KNmPastr against the Appserver class hosted in the same process. xUnit builds a
 * new instance of the class for every test, so each test gets its own port, host and KNmPastr. The
 * fields dataOut, owner, error and count are shared out and ref targets that each call overwrites.
 * The tests cover round trips through the server's per-session state, the conversion of DBNull and
 * non-array arguments, and failures that reach the caller as a COMException. They also cover
 * recovery after a server restart: the first call on the dropped connection fails with the relogin
 * text, and later calls work with the saved login data.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPastrBD;
using Xunit;

// Each test hosts the stand-in server in-process on a free loopback port and drives KNmPastr as a
// client program does: Set_Appserver first, then a login.
public class KNmPastrTests : IDisposable
{
    /// <summary>
    /// Text the tests expect after the exception type name when a call meets a dropped connection;
    /// it is compared for equality, so it must match exactly.
    /// </summary>
    private const string Relogin = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    private readonly string port;
    private ServiceHost host;
    private readonly KNmPastr pastr = new KNmPastr();
    /// <summary>
    /// owner is passed by ref as OwnerData to every AS_ call, so one call's answer becomes the next
    /// call's input.
    /// </summary>
    private object dataOut, owner;
    private string error;
    /// <summary>
    /// Receives ErrorCount from AS_ApplyUpdates and RecsOut from AS_GetRecords.
    /// </summary>
    private int count;

    public KNmPastrTests()
    {
        // Port 0 makes the system pick a free loopback port; the listener is stopped right after
        // reading the port, so the port is free for the Appserver host to bind.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
        listener.Stop();
        // Open returns an opened host, so the server is already listening when Set_Appserver is
        // given the port.
        host = Appserver.Appserver.Open(port);
        pastr.Set_Appserver("127.0.0.1", port);
    }

    public void Dispose()
    {
        // Abort ends the host at once, without waiting on the session KNmPastr may still hold.
        host.Abort();
    }

    private void Login()
    {
        // On success dataOut holds what the server sent back for the user.
        Assert.Equal(0, pastr.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
    }

    // The server goes away and comes back on the same port, with none of the earlier sessions.
    private void RestartServer()
    {
        // The new host has no sessions from before, so the user, company and stored provider data
        // are gone, while KNmPastr still holds its old channel.
        host.Close();
        host = Appserver.Appserver.Open(port);
    }

    private object GetRecords(string provider, object parameters, string commandText = "select")
    {
        // parameters is copied into a local because a ref argument needs a variable; RecsOut lands
        // in count and OwnerData in owner.
        return pastr.AS_GetRecords(provider, -1, out count, 0, commandText, ref parameters, ref owner);
    }

    [Fact]
    public void ConnectsAndLogsIn()
    {
        // A refused login is reported through the return code and error text, not through an
        // exception.
        Assert.Equal(1, pastr.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
        Assert.Equal("Login refused: no user given", error);
        Login();
        Assert.Equal(new object[] { "ana" }, dataOut);
    }

    [Fact]
    public void ReadsFromAProvider()
    {
        Login();
        pastr.AS_ApplyUpdates("clientes", new byte[] { 1, 2 }, 0, out count, ref owner);
        // AS_ApplyUpdates stored the delta under "clientes", so reading that provider gives it
        // back with one record counted.
        Assert.Equal(new byte[] { 1, 2 }, GetRecords("clientes", "Bogota"));
        Assert.Equal(1, count);
        // "ciudades" has no stored data, giving null and 0, but the call still records "Cali" as
        // that provider's params, which AS_GetParams returns below.
        Assert.Null(GetRecords("ciudades", "Cali"));
        Assert.Equal(0, count);
        // Only AS_ApplyUpdates adds a provider name, so "clientes" is the only one.
        Assert.Equal("clientes", pastr.AS_GetProviderNames());
        Assert.Equal("Cali", pastr.AS_GetParams("ciudades", ref owner));
        Assert.Equal(new byte[] { 7 }, pastr.AS_RowRequest("clientes", new byte[] { 7 }, 1, ref owner));
    }

    [Fact]
    public void SavesChangesAndReadsThemBack()
    {
        Login();
        // The stand-in answers null, which the caller receives as DBNull.
        Assert.Equal(DBNull.Value, pastr.AS_ApplyUpdates("clientes", new byte[] { 3 }, 0, out count, ref owner));
        Assert.Equal(0, count);
        Assert.Equal(new byte[] { 3 }, GetRecords("clientes", ""));
    }

    [Fact]
    public void RunsAProviderCommandAndARequest()
    {
        Login();
        object parameters = "id=5";
        pastr.AS_Execute("clientes", "delete from clientes", ref parameters, ref owner);
        // The server writes the command text back into OwnerData and keeps the params under the
        // provider.
        Assert.Equal("delete from clientes", owner);
        Assert.Equal("id=5", pastr.AS_GetParams("clientes", ref owner));
        // The array elements are joined with commas after the provider name: "a" and 1 give
        // "clientes:a,1".
        Assert.Equal("clientes:a,1", pastr.AS_DataRequest("clientes", new object[] { "a", 1 }));
    }

    [Fact]
    public void CallsGeneric()
    {
        Login();
        // Generic returns the element count and echoes the array back in dataOut.
        Assert.Equal(2, pastr.Generic(new object[] { "consulta", 42 }, out dataOut));
        Assert.Equal(new object[] { "consulta", 42 }, dataOut);
    }

    [Fact]
    public void ReadsTheServerDate()
    {
        Login();
        // Server and test share one clock, so one minute either way is enough slack.
        Assert.InRange(pastr.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void UpdatesProgramOutputs()
    {
        Login();
        pastr.ActualizarSalidas("NM001");
        pastr.ActualizarSalidas("NM002");
        pastr.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error);
        // EjecutarSQL reports the recorded outputs third, joined in call order.
        Assert.Equal("NM001,NM002", ((object[])dataOut)[2]);
    }

    [Fact]
    public void FindsOnePathPerProgram()
    {
        Login();
        pastr.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "A", "ana", out dataOut);
        // One path per program code, in input order.
        Assert.Equal(new object[] { "/programas/NM001.exe", "/programas/NM002.exe" }, dataOut);
    }

    [Fact]
    public void GeneratesRmt()
    {
        Login();
        Assert.Equal(3, pastr.GenerarRMT(new object[] { "2026", "12", "A" }));
    }

    [Fact]
    public void AssignsTheCompanyThenRunsSql()
    {
        Login();
        pastr.AsignaEmpresa(new object[] { "420" });
        Assert.Equal(0, pastr.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        // The order is company, first input element, then the outputs, which are empty because
        // none were recorded.
        Assert.Equal(new object[] { "420", "select 1", "" }, dataOut);
        Assert.Equal("", error);
    }

    [Fact]
    public void ReconnectsAndLogsInAgainWithTheSavedLoginData()
    {
        Login();
        pastr.AsignaEmpresa(new object[] { "420" });
        RestartServer();
        // A timed-out write may have reached the server: it reconnects but is not sent again.
        var ex = Assert.Throws<COMException>(() => pastr.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        Assert.Equal("System.TimeoutException  " + Relogin, ex.Message);
        // The same call then succeeds because KNmPastr has logged in again on a new session.
        Assert.Equal(0, pastr.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        // Logged in again as before; the company is not replayed.
        Assert.Equal(new object[] { null, "select 1", "" }, dataOut);
        RestartServer();
        // For AS_ApplyUpdates the expected message has no space between the type name and the
        // text.
        ex = Assert.Throws<COMException>(() => pastr.AS_ApplyUpdates("clientes", new byte[] { 4 }, 0, out count, ref owner));
        Assert.Equal("System.TimeoutException" + Relogin, ex.Message);
        Assert.Equal(DBNull.Value, pastr.AS_ApplyUpdates("clientes", new byte[] { 4 }, 0, out count, ref owner));
        // The retried write stored {4}, so the data sent after reconnecting reached the new
        // session.
        Assert.Equal(new byte[] { 4 }, GetRecords("clientes", ""));
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        Login();
        pastr.Dispose();
        // After Dispose a call fails with a message that starts with the ObjectDisposedException
        // type name.
        var ex = Assert.Throws<COMException>(() => pastr.GenerarRMT(new object[] { "2026" }));
        Assert.StartsWith("System.ObjectDisposedException", ex.Message);
    }

    [Fact]
    public void GetRecordsSendsParamsAsAnArrayAndResetsThem()
    {
        Login();
        object parameters = DBNull.Value;
        pastr.AS_GetRecords("clientes", -1, out count, 0, null, ref parameters, ref owner);
        // The stand-in answers in OwnerData how many params it got.
        Assert.Equal(1, owner);
        Assert.Equal("", pastr.AS_GetParams("clientes", ref owner));
        // After the call the caller's params variable holds "" again, whatever was passed.
        Assert.Equal("", parameters);
        parameters = 5;
        // A single value such as 5 is sent as a one-element array and arrives as 5.
        pastr.AS_GetRecords("clientes", -1, out count, 0, "select", ref parameters, ref owner);
        Assert.Equal(1, owner);
        Assert.Equal(5, pastr.AS_GetParams("clientes", ref owner));
        Assert.Equal("", parameters);
    }

    [Fact]
    public void DBNullIsSentAsOneEmptyStringAndOtherValuesMustBeArrays()
    {
        Login();
        // DBNull becomes {""}, so Generic counts one element.
        Assert.Equal(1, pastr.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "" }, dataOut);
        // Joining the one empty string leaves nothing after the colon.
        Assert.Equal("clientes:", pastr.AS_DataRequest("clientes", DBNull.Value));
        // A plain string is not an array, so the call fails with an InvalidCastException wrapped
        // in a COMException.
        var ex = Assert.Throws<COMException>(() => pastr.AS_DataRequest("clientes", "a"));
        Assert.StartsWith("System.InvalidCastException", ex.Message);
    }

    [Fact]
    public void AServerFaultReachesTheCallerWithItsTextAndIsNotRetried()
    {
        // No login was made, so the server raises its FaultException; the message is the fault
        // text alone, with no type name before it.
        var ex = Assert.Throws<COMException>(() => pastr.AS_ApplyUpdates("clientes", new byte[] { 1 }, 0, out count, ref owner));
        Assert.Equal("No session: ProgramLogin must be called first", ex.Message);
    }

    // Under Mono the first call on a dropped connection raises a TimeoutException, not a
    // CommunicationException, and the channel stays Opened instead of Faulted.
    [Fact]
    public void AfterADroppedConnectionLoginReportsAndOtherMembersAskToLogInAgain()
    {
        Login();
        RestartServer();
        // Login on a dropped connection returns 1 with an int 0 in dataOut and an error text,
        // rather than throwing.
        Assert.Equal(1, pastr.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
        Assert.Equal(0, dataOut);
        Assert.NotEmpty(error);
        // The test calls Set_Appserver again before logging in, before each next case.
        pastr.Set_Appserver("127.0.0.1", port);
        Login();
        RestartServer();
        var ex = Assert.Throws<COMException>(() => pastr.Generic(new object[] { "consulta" }, out dataOut));
        // Generic's message has no space before the relogin text.
        Assert.Equal("System.TimeoutException" + Relogin, ex.Message);
        pastr.Set_Appserver("127.0.0.1", port);
        Login();
        RestartServer();
        ex = Assert.Throws<COMException>(() => pastr.BuscarFechaServidor());
        // BuscarFechaServidor's message has two spaces before the relogin text.
        Assert.Equal("System.TimeoutException  " + Relogin, ex.Message);
        pastr.Dispose();
    }

    [Fact]
    public void AReplayedLoginThatTheServerRefusesRaisesItsReason()
    {
        // Even a refused login's data is kept and replayed after the restart.
        pastr.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error);
        RestartServer();
        var ex = Assert.Throws<COMException>(() => pastr.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        // The replayed login's error text becomes the whole exception message.
        Assert.Equal("Login refused: no user given", ex.Message);
    }
}
