// **********************************************************************
// * File: TransactionConfigServerProxy.cs
// * This file has been auto-generated.  Please edit the corresponding IDL file.
// **********************************************************************

using System;

using Ixvera.Proglibs.Dus;

using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Tbsi
{
    internal class TransactionConfigServerProxy : ITransactionConfigServer, IProxy
    {
        private bool mDisposed;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        private byte mModuleId;
        public int StubId { get; }
        private int mReferenceCount = 1;

        internal TransactionConfigServerProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            mModuleId = mConnectionHandler.GetModuleId("tbsi");
        }

        ~TransactionConfigServerProxy()
        {
            try
            {
                // Sends the release only if ReleaseReferences has not already run.
                if (!mDisposed)
                {
                    ReleaseReferences();
                }
            }
            catch (Exception)
            {
                // an exception in a destructor will crash the application.
            }
        }
       
       /// <summary>
       /// Release this object references.  This Proxy should not be used after releasing references
       /// </summary>
        public void ReleaseReferences()
        {
            mDisposed = true; // Set the disposed flag so there will be no double release.
            
            if (mConnectionHandler.IsConnected)
            {
                // 13 bytes: the 9-byte header + reference count 4.
                ByteStream buffer = mConnectionHandler.Allocate(13);

                IntMarshaller.Encode(buffer.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(buffer.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(buffer.Writer, (int)FunctionID.TRANSACTIONCONFIGSERVER__REMOVE_REF, mConnectionHandler); //Method ID
                // The full count goes in one message. For example, after two
                // IncreaseReferenceCount calls this sends 3.
                IntMarshaller.Encode(buffer.Writer, mReferenceCount, mConnectionHandler);
                ByteStream retStream = mConnectionHandler.Send(buffer, true);

                mConnectionHandler.Free(retStream);
            }

            // Runs even when disconnected and nothing was sent.
            mConnectionHandler.RemoveProxy(StubId);
        }
        
        /// <summary>
        /// Increase the reference count by 1.
        /// </summary>
        public void IncreaseReferenceCount()
        {
			lock (this)
			{
				mReferenceCount++;
			}
        }

        /// <summary>
        /// Unregister Tbs client.
        /// </summary>
        public void UnregisterClient()
        {
            int bufferSize = 9; //Stub Id + Module Id + Function Id 

            ByteStream buffer = mConnectionHandler.Allocate(bufferSize);

            IntMarshaller.Encode(buffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(buffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(buffer.Writer, (int)FunctionID.TRANSACTIONCONFIGSERVER_UNREGISTER_CLIENT, mConnectionHandler); //Method ID

            ByteStream retStream = mConnectionHandler.Send(buffer, true);

            mConnectionHandler.Free(retStream);
            // Keeps the proxy reachable until the reply is freed, so the finalizer cannot release
            // the references mid-call.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Nothing comes back in the reply, which is freed unread.
        /// </summary>
        public void GetConfigInfo()
        {
            int bufferSize = 9; //Stub Id + Module Id + Function Id 

            ByteStream buffer = mConnectionHandler.Allocate(bufferSize);

            IntMarshaller.Encode(buffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(buffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(buffer.Writer, (int)FunctionID.TRANSACTIONCONFIGSERVER_GET_CONFIG_INFO, mConnectionHandler); //Method ID

            ByteStream retStream = mConnectionHandler.Send(buffer, true);

            mConnectionHandler.Free(retStream);
            GC.KeepAlive(this);
        }

    } // end of class

}
