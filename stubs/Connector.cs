// Stand-in for the maker's Ixvera.Proglibs.Ipc2 library (no registry serves it):
// a server listens on a TCP port of this machine (of every interface when it allows remote
// clients), and a client connects to it. The port is worked out from the server name and the
// identifier components; the environment variable IPC2_PORT chooses another.

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Ixvera.Proglibs.Ipc2
{
    public class Connector
    {
        private readonly List<ConnectionHandler> mConnections = new List<ConnectionHandler>();
        private TcpListener mListener;
        private string mProtocolChksum;

        // The real library compares the checksum with its peer's; this stand-in speaks one protocol only.
        protected void SetProtocolChksum(string protocolChksum)
        {
            mProtocolChksum = protocolChksum;
        }

        // Each accepted connection gets a handler of its own, whose stub 0 is the instance's stub.
        protected void RegisterServerImpl(string serverName, bool allowRemote, Type type, object instance,
                                          Func<object, int, ConnectionHandler, IStub> stubFactory, List<string> extraIdentifierComponents)
        {
            TcpListener listener = new TcpListener(allowRemote ? IPAddress.Any : IPAddress.Loopback, GetPort(serverName, extraIdentifierComponents));
            listener.Start();
            mListener = listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        ConnectionHandler ch = new ConnectionHandler(listener.AcceptTcpClient(), true, extraIdentifierComponents);
                        ch.GetOrCreateStub(instance, type, stubFactory);
                        lock (mConnections)
                        {
                            mConnections.RemoveAll(c => !c.IsConnected);
                            mConnections.Add(ch);
                        }
                        ch.Start();
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            }) { IsBackground = true }.Start();
        }

        protected void UnregisterServerImpl()
        {
            mListener?.Stop();
            mListener = null;
            lock (mConnections)
            {
                mConnections.ForEach(ch => ch.Close());
                mConnections.Clear();
            }
        }

        // Connects to the server on this machine when host is null, else on the named host.
        protected ConnectionHandler ConnectImpl(string serverName, string host, List<string> extraIdentifierComponents)
        {
            TcpClient client = new TcpClient();
            int port = GetPort(serverName, extraIdentifierComponents);
            if (host == null)
            {
                client.Connect(IPAddress.Loopback, port);
            }
            else
            {
                client.Connect(host, port);
            }
            ConnectionHandler ch = new ConnectionHandler(client, false, extraIdentifierComponents);
            ch.Start();
            return ch;
        }

        protected void DisconnectImpl(ConnectionHandler ch)
        {
            ch.Close();
        }

        private static int GetPort(string serverName, List<string> extraIdentifierComponents)
        {
            string setting = Environment.GetEnvironmentVariable("IPC2_PORT");
            if (!string.IsNullOrEmpty(setting))
            {
                return int.Parse(setting);
            }
            int hash = 17;
            foreach (char c in serverName + "/" + string.Join("/", extraIdentifierComponents))
            {
                hash = unchecked(hash * 31 + c);
            }
            return 20000 + (hash & 0x7fffffff) % 20000;
        }
    }
}
