// Stand-in for the maker's Ixvera.Proglibs.Ipc2 library (no registry serves it):
// one TCP connection, with this side's stub table and proxy table.
// A frame is: kind (request, reply or failed), call id, payload length, payload.
// A request's payload is what a proxy wrote: target stub id, module id, function id, arguments.
// Each request is served on a thread of its own, so a side that waits in Send still serves
// the other side's calls (a server can call its client back from inside the client's call).

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Ixvera.Proglibs.Ipc2
{
    public class ConnectionHandler
    {
        private const byte REQUEST = 0;
        private const byte REPLY = 1;
        private const byte FAILED = 2;

        private readonly TcpClient mClient;
        private readonly Stream mStream;
        private readonly List<string> mModules;
        private readonly Dictionary<int, (IStub Stub, Type Type)> mStubs = new Dictionary<int, (IStub Stub, Type Type)>();
        private readonly Dictionary<int, IProxy> mProxies = new Dictionary<int, IProxy>();
        private readonly ConcurrentDictionary<int, TaskCompletionSource<byte[]>> mPending = new ConcurrentDictionary<int, TaskCompletionSource<byte[]>>();
        private int mNextStubId;
        private int mNextCallId;
        private volatile bool mConnected = true;

        internal ConnectionHandler(TcpClient client, bool isServer, List<string> modules)
        {
            client.NoDelay = true;
            mClient = client;
            mStream = client.GetStream();
            mModules = modules;
            IsServer = isServer;
        }

        public bool IsServer { get; }

        public bool IsConnected
        {
            get { return mConnected; }
        }

        public byte GetModuleId(string moduleName)
        {
            return (byte)mModules.IndexOf(moduleName);
        }

        public ByteStream Allocate(int size)
        {
            return new ByteStream(new MemoryStream(size));
        }

        public void Free(ByteStream stream)
        {
            stream?.Reader.Dispose();
        }

        // Sends a request and returns the reply; null when the connection is lost
        // or the other side failed to serve the request.
        public ByteStream Send(ByteStream toSend, bool waitForReply)
        {
            int callId = Interlocked.Increment(ref mNextCallId);
            TaskCompletionSource<byte[]> reply = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            mPending[callId] = reply;
            if (!mConnected || !Write(REQUEST, callId, toSend.ToArray()) || !waitForReply)
            {
                mPending.TryRemove(callId, out _);
                return null;
            }
            byte[] payload = reply.Task.Result;
            return payload == null ? null : new ByteStream(new MemoryStream(payload));
        }

        public IStub GetOrCreateStub(object key, Type type, Func<object, int, ConnectionHandler, IStub> factory)
        {
            lock (mStubs)
            {
                foreach ((IStub Stub, Type Type) entry in mStubs.Values)
                {
                    if (ReferenceEquals(entry.Stub.Key, key) && entry.Type == type)
                    {
                        entry.Stub.IncreaseReferenceCount();
                        return entry.Stub;
                    }
                }
                IStub stub = factory(key, mNextStubId++, this);
                mStubs[stub.Id] = (stub, type);
                return stub;
            }
        }

        public IStub GetStub(int id)
        {
            lock (mStubs)
            {
                mStubs.TryGetValue(id, out (IStub Stub, Type Type) entry);
                return entry.Stub;
            }
        }

        public void DecreaseStubReferenceCount(IStub stub, int amount, Type type)
        {
            lock (mStubs)
            {
                if (stub.DecreaseReferenceCount(amount) == 0)
                {
                    mStubs.Remove(stub.Id);
                }
            }
        }

        public IProxy GetOrCreateProxy(int stubId, Func<int, ConnectionHandler, IProxy> factory)
        {
            lock (mProxies)
            {
                if (mProxies.TryGetValue(stubId, out IProxy proxy))
                {
                    proxy.IncreaseReferenceCount();
                    return proxy;
                }
                return mProxies[stubId] = factory(stubId, this);
            }
        }

        public void RemoveProxy(int stubId)
        {
            lock (mProxies)
            {
                mProxies.Remove(stubId);
            }
        }

        internal void Start()
        {
            new Thread(ReadLoop) { IsBackground = true }.Start();
        }

        internal void Close()
        {
            mConnected = false;
            mClient.Close();
            foreach (int callId in mPending.Keys)
            {
                if (mPending.TryRemove(callId, out TaskCompletionSource<byte[]> reply))
                {
                    reply.TrySetResult(null);
                }
            }
        }

        private void ReadLoop()
        {
            try
            {
                BinaryReader reader = new BinaryReader(mStream);
                while (true)
                {
                    byte kind = reader.ReadByte();
                    int callId = reader.ReadInt32();
                    byte[] payload = reader.ReadBytes(reader.ReadInt32());
                    if (kind == REQUEST)
                    {
                        new Thread(() => Serve(callId, payload)) { IsBackground = true }.Start();
                    }
                    else if (mPending.TryRemove(callId, out TaskCompletionSource<byte[]> reply))
                    {
                        reply.TrySetResult(kind == REPLY ? payload : null);
                    }
                }
            }
            catch (Exception)
            {
                // The other side is gone.
            }
            Close();
        }

        private void Serve(int callId, byte[] payload)
        {
            try
            {
                ByteStream data = new ByteStream(new MemoryStream(payload));
                IStub stub = GetStub(data.Reader.ReadInt32());
                Write(REPLY, callId, stub.Receive(data, this).ToArray());
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Ipc2: a call could not be served: " + e.Message);
                Write(FAILED, callId, new byte[0]);
            }
        }

        private bool Write(byte kind, int callId, byte[] payload)
        {
            MemoryStream frame = new MemoryStream(9 + payload.Length);
            BinaryWriter writer = new BinaryWriter(frame);
            writer.Write(kind);
            writer.Write(callId);
            writer.Write(payload.Length);
            writer.Write(payload);
            try
            {
                lock (mStream)
                {
                    mStream.Write(frame.GetBuffer(), 0, (int)frame.Length);
                }
                return true;
            }
            catch (Exception)
            {
                Close();
                return false;
            }
        }
    }
}
