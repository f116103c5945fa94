// The two callers of the TBSI interface, one a process:
//   dotnet run --project example -- server         registers an ITbsi and serves until stopped
//   dotnet run --project example -- client [host]  connects, registers both clients and reports
using System;
using System.Threading;
using Ixvera.IFace.Tbsi;

namespace TbsiExample
{
    /// <summary>
    /// Server-side entry point: each registration logs its argument and returns a new session that
    /// keeps the caller's callback object, so every registered client gets its own session.
    /// </summary>
    internal class ExampleServer : ITbsi
    {
        public ITransactionBitmapServer RegisterBitmapClient(ITransactionBitmapClient client, string clientIpAddress)
        {
            Console.WriteLine($"RegisterBitmapClient(clientIpAddress={clientIpAddress})");
            return new BitmapSession(client);
        }

        public ITransactionConfigServer RegisterConfigClient(ITransactionConfigClient client, string clientId)
        {
            Console.WriteLine($"RegisterConfigClient(clientId={clientId})");
            return new ConfigSession(client);
        }
    }

    /// <summary>
    /// Handles bitmap calls from one client. Most methods only log; BitmapCompleted, TbmStarted and
    /// GenerateLogging also answer through the stored client callback.
    /// </summary>
    internal class BitmapSession : ITransactionBitmapServer
    {
        private readonly ITransactionBitmapClient mClient;

        public BitmapSession(ITransactionBitmapClient client)
        {
            mClient = client;
        }

        public void UnregisterClient() { Console.WriteLine("Bitmap UnregisterClient()"); }
        public void CurrentProcessingAborted() { Console.WriteLine("CurrentProcessingAborted()"); }
        public void BlackpointCompensationSet() { Console.WriteLine("BlackpointCompensationSet()"); }
        public void TbmStopped() { Console.WriteLine("TbmStopped()"); }

        public void BitmapCompleted(int frameId, int bitmapId, string ripUnitId, bool blackOnly)
        {
            Console.WriteLine($"BitmapCompleted(frameId={frameId}, bitmapId={bitmapId}, ripUnitId={ripUnitId}, blackOnly={blackOnly})");
            // Echoes back the same ids it was told about, so the client's call BitmapCompleted(1,
            // 2, "rip-1", true) leads to ReleaseBitmap(1, 2, "rip-1"); blackOnly is only logged.
            mClient.ReleaseBitmap(frameId, bitmapId, ripUnitId);
        }

        public void TbmStarted()
        {
            Console.WriteLine("TbmStarted()");
            // Answers the start notice by pushing the Adobe blackpoint setting back to the client.
            mClient.SetBlackpointCompensation(BlackpointCompensation.Adobe);
        }

        public void GenerateLogging()
        {
            Console.WriteLine("GenerateLogging()");
            // Answers a logging request by asking the client to abort its current processing.
            mClient.AbortCurrentProcessing();
        }
    }

    /// <summary>
    /// Handles config calls from one client; the config data goes back through the callback, not as
    /// a return value.
    /// </summary>
    internal class ConfigSession : ITransactionConfigServer
    {
        private readonly ITransactionConfigClient mClient;

        public ConfigSession(ITransactionConfigClient client)
        {
            mClient = client;
        }

        public void UnregisterClient() { Console.WriteLine("Config UnregisterClient()"); }

        public void GetConfigInfo()
        {
            Console.WriteLine("GetConfigInfo()");
            // GetConfigInfo returns nothing, so the ConfigInfo reaches the caller only through
            // SetConfigInfo on the client it registered with.
            mClient.SetConfigInfo(new ConfigInfo { Licensed = true, SraVersion = "1.1.0", MaxXSize = 8192, MaxZSize = 4096, BitmapFormat = BitmapFormat.Niagara });
        }
    }

    /// <summary>
    /// One object serves as both callback types, so the same instance is passed to both
    /// registrations in Main. Every callback only logs.
    /// </summary>
    internal class ExampleClient : ITransactionBitmapClient, ITransactionConfigClient
    {
        public void SetBlackpointCompensation(BlackpointCompensation blackpointCompensation) { Console.WriteLine($"SetBlackpointCompensation({blackpointCompensation})"); }
        public void ReleaseBitmap(int frameId, int bitmapId, string ripUnitId) { Console.WriteLine($"ReleaseBitmap(frameId={frameId}, bitmapId={bitmapId}, ripUnitId={ripUnitId})"); }
        public void AbortCurrentProcessing() { Console.WriteLine("AbortCurrentProcessing()"); }
        public void SetConfigInfo(ConfigInfo configInfo) { Console.WriteLine($"SetConfigInfo({configInfo})"); }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            // The server branch sleeps forever and never reaches the usage check below, so the
            // process ends only when it is stopped from outside.
            if (args.Length == 1 && args[0] == "server")
            {
                TbsiConnector.RegisterServer(new ExampleServer());
                Console.WriteLine("TBSI server registered; stop it with Ctrl+C");
                Thread.Sleep(Timeout.Infinite);
            }
            // Accepts only "client" or "client host". For example, "server extra" has two
            // arguments and does not start with "client", so it prints usage and returns 1.
            if (args.Length < 1 || args.Length > 2 || args[0] != "client")
            {
                Console.WriteLine("usage: TbsiExample server | client [host]");
                return 1;
            }

            // With a host argument, connects to that host; otherwise uses the parameterless
            // Connect overload.
            ITbsi tbsi = args.Length == 2 ? TbsiConnector.Connect(args[1]) : TbsiConnector.Connect();
            ExampleClient client = new ExampleClient();
            // Passes the machine name as the clientIpAddress argument, while the config
            // registration uses a fixed id string.
            ITransactionBitmapServer bitmapServer = tbsi.RegisterBitmapClient(client, Environment.MachineName);
            ITransactionConfigServer configServer = tbsi.RegisterConfigClient(client, "example-client");
            // Both sessions must exist before these calls. Each call below uses the session
            // returned by its own registration.
            configServer.GetConfigInfo();
            bitmapServer.TbmStarted();
            bitmapServer.BitmapCompleted(1, 1, "rip-1", false);
            bitmapServer.BitmapCompleted(1, 2, "rip-1", true);
            bitmapServer.BlackpointCompensationSet();
            bitmapServer.GenerateLogging();
            bitmapServer.CurrentProcessingAborted();
            bitmapServer.TbmStopped();
            // Both sessions are unregistered before Disconnect is called on the connection that
            // created them.
            bitmapServer.UnregisterClient();
            configServer.UnregisterClient();
            TbsiConnector.Disconnect(tbsi);
            return 0;
        }
    }
}
