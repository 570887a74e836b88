// A stand-in for SQL Server: listens on 127.0.0.1, speaks the TDS that Mono's SqlClient uses and hands the SQL to SQLite.
// Start: dotnet SqlServer.dll [--port 1433] --data DIR --sa-password PW
using System.Net;
using System.Net.Sockets;

static class Program
{
	internal static string DataDir, SaPassword;

	static void Main(string[] args)
	{
		int port = 1433;
		for (int i = 0; i + 1 < args.Length; i += 2) {
			if (args[i] == "--port") port = int.Parse(args[i + 1]);
			else if (args[i] == "--data") DataDir = Path.GetFullPath(args[i + 1]);
			else if (args[i] == "--sa-password") SaPassword = args[i + 1];
		}
		if (DataDir == null || SaPassword == null) {
			Console.Error.WriteLine("usage: SqlServer [--port 1433] --data DIR --sa-password PW");
			Environment.Exit(2);
		}
		Databases.Init();
		TcpListener listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Console.WriteLine("listening on 127.0.0.1:" + port);
		while (true) {
			TcpClient client = listener.AcceptTcpClient();
			new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
		}
	}
}
