/*
 * Runs the TBSI interface end to end over a real loopback connection. Each test of
 * TbsiConnectorTests registers a FakeServer, connects through RecordingBrokers and then compares
 * the text lines that the fakes on the far side appended to their Calls lists, in call order.
 * RecordingBroker keeps the ConnectionHandler of each end, so tests can look into the stub tables
 * and send hand-built requests. The static constructor sets IPC2_PORT before the class's first
 * test. The constructor registers and connects, and Dispose disconnects and unregisters, around
 * every test. ConfigInfoTests checks ConfigInfo copying, equality, hashing and text with no
 * connection at all.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Ixvera.IFace.Tbsi;
using Ixvera.Proglibs.Ipc2;
using Xunit;

// TbsiConnector serves one ITbsi per process, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixvera.IFace.Tbsi.Tests
{
    /// <summary>
    /// Acts as all three server interfaces at once. Both Register methods return this instance, so
    /// later calls through the returned server land on the same Calls list, and the client objects
    /// it receives are kept so tests can call back into the client.
    /// </summary>
    internal class FakeServer : ITbsi, ITransactionBitmapServer, ITransactionConfigServer
    {
        public readonly List<string> Calls = new List<string>();
        public ITransactionBitmapClient BitmapClient;
        public ITransactionConfigClient ConfigClient;
        public ConfigInfo Info = new ConfigInfo();

        public ITransactionBitmapServer RegisterBitmapClient(ITransactionBitmapClient client, string clientIpAddress)
        {
            Calls.Add("RegisterBitmapClient " + clientIpAddress);
            BitmapClient = client;
            return this;
        }

        public ITransactionConfigServer RegisterConfigClient(ITransactionConfigClient client, string clientId)
        {
            Calls.Add("RegisterConfigClient " + clientId);
            ConfigClient = client;
            return this;
        }

        /// <summary>
        /// Both server interfaces declare UnregisterClient, so each is implemented explicitly with
        /// its own text, and the tests can tell which interface a call came through.
        /// </summary>
        void ITransactionBitmapServer.UnregisterClient() { Calls.Add("bitmap UnregisterClient"); }
        public void BitmapCompleted(int frameId, int bitmapId, string ripUnitId, bool blackOnly) { Calls.Add($"BitmapCompleted {frameId} {bitmapId} {ripUnitId} {blackOnly}"); }
        public void TbmStarted() { Calls.Add("TbmStarted"); }
        public void CurrentProcessingAborted() { Calls.Add("CurrentProcessingAborted"); }
        public void BlackpointCompensationSet() { Calls.Add("BlackpointCompensationSet"); }
        public void GenerateLogging() { Calls.Add("GenerateLogging"); }
        public void TbmStopped() { Calls.Add("TbmStopped"); }
        void ITransactionConfigServer.UnregisterClient() { Calls.Add("config UnregisterClient"); }

        /// <summary>
        /// Calls the config client back before this call returns, so the client's side must serve
        /// SetConfigInfo while it still waits for GetConfigInfo. ConfigClient is null unless
        /// RegisterConfigClient ran first.
        /// </summary>
        public void GetConfigInfo()
        {
            Calls.Add("GetConfigInfo");
            ConfigClient.SetConfigInfo(Info);
        }
    }

    /// <summary>
    /// SetConfigInfo stores what arrives instead of recording text, so a test can compare it with
    /// the server's value.
    /// </summary>
    internal class FakeClient : ITransactionBitmapClient, ITransactionConfigClient
    {
        public readonly List<string> Calls = new List<string>();
        public ConfigInfo Info;

        public void SetBlackpointCompensation(BlackpointCompensation blackpointCompensation) { Calls.Add("SetBlackpointCompensation " + blackpointCompensation); }
        public void ReleaseBitmap(int frameId, int bitmapId, string ripUnitId) { Calls.Add($"ReleaseBitmap {frameId} {bitmapId} {ripUnitId}"); }
        public void AbortCurrentProcessing() { Calls.Add("AbortCurrentProcessing"); }
        public void SetConfigInfo(ConfigInfo configInfo) { Info = configInfo; }
    }

    // Keeps the connection handlers that the connector hands to the broker on each side.
    internal class RecordingBroker : InterfaceBroker
    {
        public ConnectionHandler ServerSide;
        public ConnectionHandler ClientSide;

        /// <summary>
        /// Runs when a TBSI stub is made for a connection; keeping ch gives the tests the server
        /// end's handler, and the base result is returned unchanged.
        /// </summary>
        public override IStub MakeTbsiStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ITbsi instance)
        {
            ServerSide = ch;
            return base.MakeTbsiStub(key, id, ch, brokers, instance);
        }

        /// <summary>
        /// Runs when a TBSI proxy is made, giving the tests the client end's handler; a later proxy
        /// overwrites the field.
        /// </summary>
        public override IProxy MakeTbsiProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            ClientSide = ch;
            return base.MakeTbsiProxy(id, ch, brokers);
        }
    }

    internal class RecordingBrokers : IInterfaceBrokers
    {
        /// <summary>
        /// One broker instance serves both ends of a test, so the cast in Broker always succeeds.
        /// </summary>
        public InterfaceBroker Tbsi { get; } = new RecordingBroker();
    }

    public class TbsiConnectorTests : IDisposable
    {
        private readonly FakeServer mServer = new FakeServer();
        private readonly FakeClient mClient = new FakeClient();
        private readonly RecordingBrokers mBrokers = new RecordingBrokers();
        private readonly ITbsi mTbsi;

        static TbsiConnectorTests()
        {
            // A free port of this machine, so a running example server does not stand in the way.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system pick an unused port; the probe is stopped so the server can
            // bind it, and the connector then takes every port from IPC2_PORT instead of the name
            // hash.
            probe.Start();
            Environment.SetEnvironmentVariable("IPC2_PORT", ((IPEndPoint)probe.LocalEndpoint).Port.ToString());
            probe.Stop();
        }

        public TbsiConnectorTests()
        {
            // Register comes before Connect, because connecting needs a listening server; both use
            // mBrokers, so RecordingBroker sees both ends.
            TbsiConnector.RegisterServerUsingBrokers(mServer, mBrokers);
            mTbsi = TbsiConnector.ConnectUsingBrokers(mBrokers);
        }

        public void Dispose()
        {
            // Runs after every test, including those that already disconnected or unregistered on
            // their own.
            TbsiConnector.Disconnect(mTbsi);
            TbsiConnector.UnregisterServer();
        }

        private RecordingBroker Broker
        {
            get { return (RecordingBroker)mBrokers.Tbsi; }
        }

        [Fact]
        public void ServeAndConnect()
        {
            Assert.NotNull(Broker.ServerSide);
            Assert.NotNull(Broker.ClientSide);
            Assert.NotNull(mTbsi.RegisterConfigClient(mClient, "with brokers"));
            // The fixture's pair is torn down here so the same port can serve a second server
            // registered without brokers.
            TbsiConnector.Disconnect(mTbsi);
            TbsiConnector.UnregisterServer();

            FakeServer server = new FakeServer();
            TbsiConnector.RegisterServer(server);
            ITbsi local = TbsiConnector.Connect();
            // Connecting by host name goes through a name lookup instead of the loopback address,
            // yet both clients must reach the one server.
            ITbsi named = TbsiConnector.Connect("localhost");
            Assert.NotNull(local.RegisterConfigClient(mClient, "local"));
            Assert.NotNull(named.RegisterConfigClient(mClient, "named"));
            TbsiConnector.Disconnect(local);
            TbsiConnector.Disconnect(named);
            TbsiConnector.UnregisterServer();
            // Each server must see only the calls made through its own registration.
            Assert.Equal(new[] { "RegisterConfigClient local", "RegisterConfigClient named" }, server.Calls);
            Assert.Equal(new[] { "RegisterConfigClient with brokers" }, mServer.Calls);

            // With the listener stopped, a new connection to the port is refused and surfaces as a
            // SocketException.
            Assert.ThrowsAny<SocketException>(() => TbsiConnector.Connect());
        }

        [Fact]
        public void BitmapClientCallsReachTheServer()
        {
            ITransactionBitmapServer bitmaps = mTbsi.RegisterBitmapClient(mClient, "");
            // A negative int, a non-ASCII string and a bool must survive the trip; ü takes two
            // bytes in UTF-8, so mixing up byte and char counts would cut the string.
            bitmaps.BitmapCompleted(3, -4, "rip-ü", true);
            bitmaps.TbmStarted();
            bitmaps.CurrentProcessingAborted();
            bitmaps.BlackpointCompensationSet();
            bitmaps.GenerateLogging();
            bitmaps.TbmStopped();
            bitmaps.UnregisterClient();

            Assert.NotNull(mServer.BitmapClient);
            Assert.Equal(new[] { "RegisterBitmapClient ", "BitmapCompleted 3 -4 rip-ü True", "TbmStarted", "CurrentProcessingAborted",
                                 "BlackpointCompensationSet", "GenerateLogging", "TbmStopped", "bitmap UnregisterClient" }, mServer.Calls);
        }

        [Fact]
        public void ServerCallsReachTheBitmapClient()
        {
            // Registering first fills mServer.BitmapClient, through which the calls then travel
            // from server to client.
            mTbsi.RegisterBitmapClient(mClient, "client");
            mServer.BitmapClient.SetBlackpointCompensation(BlackpointCompensation.Ixvera);
            mServer.BitmapClient.ReleaseBitmap(7, 8, "rip");
            mServer.BitmapClient.AbortCurrentProcessing();

            Assert.Equal(new[] { "SetBlackpointCompensation Ixvera", "ReleaseBitmap 7 8 rip", "AbortCurrentProcessing" }, mClient.Calls);
        }

        [Fact]
        public void ConfigInfoArrivesFromInsideGetConfigInfo()
        {
            // A null string and a negative size check that such values come through unchanged.
            mServer.Info = new ConfigInfo { Licensed = true, SraVersion = null, MaxXSize = 1200, MaxZSize = -5, BitmapFormat = BitmapFormat.Niagara };
            ITransactionConfigServer config = mTbsi.RegisterConfigClient(mClient, "config");
            config.GetConfigInfo();
            config.UnregisterClient();

            // Equal but not the same object: the client holds a decoded copy, so only value
            // equality can match.
            Assert.Equal(mServer.Info, mClient.Info);
            Assert.NotSame(mServer.Info, mClient.Info);
            Assert.Equal(new[] { "RegisterConfigClient config", "GetConfigInfo", "config UnregisterClient" }, mServer.Calls);
        }

        [Fact]
        public void ReleasedProxyFreesItsStubAndSameObjectGivesSameProxy()
        {
            // Registering the same client object twice must give back the same server proxy and
            // the same client object on the server, as each side reuses the stub found by key and
            // type and the proxy kept for that stub id.
            ITransactionBitmapServer first = mTbsi.RegisterBitmapClient(mClient, "a");
            ITransactionBitmapClient firstClient = mServer.BitmapClient;
            ITransactionBitmapServer second = mTbsi.RegisterBitmapClient(mClient, "b");
            Assert.Same(first, second);
            Assert.Same(firstClient, mServer.BitmapClient);

            // first's stub lives on the server end and firstClient's stub on the client end.
            int serverStubId = ((IProxy)first).StubId;
            int clientStubId = ((IProxy)firstClient).StubId;
            Assert.NotNull(Broker.ServerSide.GetStub(serverStubId));
            Assert.NotNull(Broker.ClientSide.GetStub(clientStubId));
            ((IProxy)first).ReleaseReferences();
            ((IProxy)firstClient).ReleaseReferences();
            // Each stub was handed out twice, yet the single ReleaseReferences above is expected
            // to take it out of its table.
            Assert.Null(Broker.ServerSide.GetStub(serverStubId));
            Assert.Null(Broker.ClientSide.GetStub(clientStubId));

            // A new registration after release makes a new stub and proxy, and calls through it
            // must still reach the server.
            ITransactionBitmapServer third = mTbsi.RegisterBitmapClient(mClient, "c");
            Assert.NotSame(first, third);
            third.TbmStarted();
            Assert.Equal("TbmStarted", mServer.Calls[^1]);
        }

        [Fact]
        public void ErrorPaths()
        {
            // An unknown function id ends in Dus.Fatal, and the caller gets no reply instead of waiting.
            int stubId = ((IProxy)mTbsi).StubId;
            // A hand-built request in the proxy layout: stub id, module byte and a function id
            // that no method has; 9 bytes is 4 + 1 + 4.
            ConnectionHandler ch = Broker.ClientSide;
            ByteStream message = ch.Allocate(9);
            IntMarshaller.Encode(message.Writer, stubId, ch);
            ByteMarshaller.Encode(message.Writer, 0, ch);
            IntMarshaller.Encode(message.Writer, 99, ch);
            // Serving fails, and the failed frame that comes back makes Send return null instead
            // of blocking.
            Assert.Null(ch.Send(message, true));

            ConnectionHandler serverSide = Broker.ServerSide;
            // The same body without the stub id, which Serve reads first, goes straight to the
            // stub so the exception itself can be checked; Position is reset because writing left
            // it at the end.
            ByteStream data = serverSide.Allocate(5);
            ByteMarshaller.Encode(data.Writer, 0, serverSide);
            IntMarshaller.Encode(data.Writer, 99, serverSide);
            data.Reader.BaseStream.Position = 0;
            InvalidOperationException fatal = Assert.Throws<InvalidOperationException>(() => serverSide.GetStub(stubId).Receive(data, serverSide));
            Assert.Equal("Unsupported method: 99", fatal.Message);

            // A call with a return value after the server has gone reports the lost connection.
            TbsiConnector.UnregisterServer();
            // The server's connections are closed, so this call, which needs a reply, is expected
            // to fail with a lost-connection message.
            InvalidOperationException lost = Assert.Throws<InvalidOperationException>(() => mTbsi.RegisterBitmapClient(mClient, "late"));
            Assert.Contains("connection was lost", lost.Message);
        }
    }

    /// <summary>
    /// Needs no connection or port, so it stands apart from the fixture above.
    /// </summary>
    public class ConfigInfoTests
    {
        [Fact]
        public void CopyEqualityAndText()
        {
            ConfigInfo info = new ConfigInfo { Licensed = true, SraVersion = "2.1", MaxXSize = 10, MaxZSize = 20, BitmapFormat = BitmapFormat.Niagara };
            ConfigInfo copy = new ConfigInfo(info);
            Assert.True(info == copy);
            Assert.False(info != copy);
            Assert.True(info.Equals(copy));
            Assert.Equal(info.GetHashCode(), copy.GetHashCode());
            Assert.False(info == null);
            Assert.False(info.Equals("2.1"));

            // Each lambda changes one field of a fresh copy, so every field must take part in
            // equality on its own.
            foreach (Action<ConfigInfo> change in new Action<ConfigInfo>[] { c => c.Licensed = false, c => c.SraVersion = null,
                     c => c.MaxXSize = 11, c => c.MaxZSize = 21, c => c.BitmapFormat = BitmapFormat.Orca })
            {
                ConfigInfo other = new ConfigInfo(info);
                change(other);
                Assert.True(info != other);
                Assert.False(info.Equals(other));
            }

            Assert.Equal("ConfigInfo; licensed=True; sra_version=2.1; max_x_size=10; max_z_size=20; bitmap_format=Niagara", info.ToString());
            copy.SraVersion = null;
            // A null SraVersion is written as 'none' in quotes.
            Assert.Equal("ConfigInfo; licensed=True; sra_version='none'; max_x_size=10; max_z_size=20; bitmap_format=Niagara", copy.ToString());
            // Hashing must handle a null SraVersion and agree between copies.
            Assert.Equal(new ConfigInfo(copy).GetHashCode(), copy.GetHashCode());
        }
    }
}
