// Stand-in for the licence check-in server, which can't be had. It listens on this machine
// (127.0.0.1) and answers every check-in, install or heartbeat, with the status "revoked":
// no key is ever accepted.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace LicenseServer
{
	public sealed class RefusingLicenseServer : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();

		/// <summary>
		/// The address the tests point the program's check-in at.
		/// </summary>
		public string Url { get; }

		/// <summary>
		/// The body of the last check-in received.
		/// </summary>
		public string LastRequest { get; private set; }

		public RefusingLicenseServer()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = $"http://127.0.0.1:{port}/checkin.php";
			listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			listener.Start();
			_ = Task.Run(Serve);
		}

		private async Task Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				using (StreamReader reader = new StreamReader(context.Request.InputStream))
				{
					LastRequest = await reader.ReadToEndAsync();
				}
				byte[] body = Encoding.UTF8.GetBytes("{\"status\":\"revoked\",\"message\":\"This key is not valid.\"}");
				context.Response.ContentType = "application/json";
				await context.Response.OutputStream.WriteAsync(body);
				context.Response.Close();
			}
		}

		public void Dispose()
		{
			listener.Close();
		}
	}
}
