using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TalviMex.UI.CLI;
using TalviMex.UI.CLI.TextOutput;
using TalviMex.UI.Service;
using TalviMex.UI.Service.Api;
using TalviMex.UI.Service.Api.Com;
using TalviMex.UI.Service.Api.Messages;
using Xunit;

namespace TalviMex.Tests
{
	/// <summary>
	/// The service's server on a loopback port, with a session that has not passed the licence
	/// check (no run here can pass it), and the client library talking to it.
	/// </summary>
	[Collection("Session")]
	public class ServiceTests
	{
		[Fact]
		public void ServerAnswersInitAndStopsOnStop()
		{
			Serve((server, listening) =>
			{
				int port = server.LocalEndPoint.Port;
				var manager = new ServiceManager(new ServiceManagerSettings());
				using (var connection = manager.ConnectToService(port))
				{
					Assert.Equal(Process.GetCurrentProcess().Id, ((IServiceConnectionInternal)connection).ProcessId);
					Assert.Equal(typeof(Server).Assembly.GetName().Version, connection.ServiceVersion);
				}

				Assert.True(manager.StopService(port, false));
				Assert.True(listening.Join(10000));
			});
		}

		[Fact]
		public void SilentRunWithoutLoginFails()
		{
			Serve((server, listening) =>
			{
				var manager = new ServiceManager(new ServiceManagerSettings());
				using (var connection = manager.ConnectToService(server.LocalEndPoint.Port))
				{
					Assert.Equal((int)CmdExitCode.UnresolvedArguments, connection.SilentRun("missing.sm"));
					// A run that passes the argument checks meets the login guard of SilentMode,
					// and the server ends the connection without an answer.
					Assert.Throws<EndOfStreamException>(() => connection.SilentRun("-i"));
				}
			});
		}

		[Fact]
		public void ConnectionFromAnotherAddressIsIgnored()
		{
			Serve((server, listening) =>
			{
				using (var client = new TcpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0)))
				{
					client.Connect(IPAddress.Loopback, server.LocalEndPoint.Port);
					client.ReceiveTimeout = 2000;
					ServiceProtocol.WriteServiceMsg(new StreamWriter(client.GetStream(), ServiceProtocol.UTF8NoBOM), new MsgInit());
					Assert.Throws<IOException>(() => client.GetStream().ReadByte());
				}

				using (var connection = new ServiceManager(new ServiceManagerSettings()).ConnectToService(server.LocalEndPoint.Port))
					Assert.NotNull(connection.ServiceVersion);
			});
		}

		[Fact]
		public void FactoryGivesSettingsAndManager()
		{
			var factory = new TalviMexServiceFactory();
			var settings = factory.CreateServiceManagerSettings(AppDomain.CurrentDomain.BaseDirectory);
			Assert.True(File.Exists(settings.ServiceExecutablePath));
			var manager = factory.CreateServiceManager(settings);
			Assert.Same(settings, manager.Settings);
			Assert.False(manager.StopService(FreePort()));
		}

		/// <summary>
		/// Runs the server's Listen in a thread for the time of <paramref name="use"/>, which starts
		/// once the server listens.
		/// </summary>
		private static void Serve(Action<Server, Thread> use)
		{
			var output = new TextOut(new TextOutToString()).Flow;
			using (var session = SilentModeStartup.Initialize("TalviMex", "TalviMex", typeof(ServiceTests),
				typeof(ServiceTests).Assembly, null, null, output, false))
			using (var server = new Server(IPAddress.Loopback, FreePort(), session))
			{
				var listening = new Thread(() => server.Listen(output));
				listening.Start();
				try
				{
					var wait = Stopwatch.StartNew();
					while (server.IsListening != true)
					{
						Assert.True(wait.ElapsedMilliseconds < 10000, "The server did not start listening");
						Thread.Sleep(10);
					}
					use(server, listening);
				}
				finally
				{
					server.Stop();
					listening.Join();
				}
			}
		}

		private static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}
