// **********************************************************************
// * File: TransactionBitmapServerProxy.cs
// * This file has been auto-generated.  Please edit the corresponding IDL file.
// **********************************************************************

using System;

using Ixvera.Proglibs.Dus;

using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Tbsi
{
    internal class TransactionBitmapServerProxy : ITransactionBitmapServer, IProxy
    {
        private bool mDisposed;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        private byte mModuleId;
        public int StubId { get; }
        /// <summary>
        /// Counts the references this proxy holds on the remote stub. It starts at 1 and is handed
        /// back all at once by ReleaseReferences.
        /// </summary>
        private int mReferenceCount = 1;

        internal TransactionBitmapServerProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            mModuleId = mConnectionHandler.GetModuleId("tbsi");
        }

        /// <summary>
        /// Sends the release only if ReleaseReferences has not already run.
        /// </summary>
        ~TransactionBitmapServerProxy()
        {
            try
            {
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
            
            // When disconnected nothing is sent, but the proxy is still removed from the handler
            // below.
            if (mConnectionHandler.IsConnected)
            {
                // 13 bytes: stub id 4 + module id 1 + function id 4 + reference count 4.
                ByteStream buffer = mConnectionHandler.Allocate(13);

                IntMarshaller.Encode(buffer.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(buffer.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(buffer.Writer, (int)FunctionID.TRANSACTIONBITMAPSERVER__REMOVE_REF, mConnectionHandler); //Method ID
                // The whole accumulated count goes in one message. For example, after two
                // IncreaseReferenceCount calls this sends 3.
                IntMarshaller.Encode(buffer.Writer, mReferenceCount, mConnectionHandler);
                ByteStream retStream = mConnectionHandler.Send(buffer, true);

                mConnectionHandler.Free(retStream);
            }

            // Runs in both branches so the handler no longer returns this proxy for StubId.
            mConnectionHandler.RemoveProxy(StubId);
        }
        
        /// <summary>
        /// Increase the reference count by 1.
        /// </summary>
        public void IncreaseReferenceCount()
        {
			// Increments can come from more than one thread, so the count is updated under the
			// lock.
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
            IntMarshaller.Encode(buffer.Writer, (int)FunctionID.TRANSACTIONBITMAPSERVER_UNREGISTER_CLIENT, mConnectionHandler); //Method ID

            ByteStream retStream = mConnectionHandler.Send(buffer, true);

            mConnectionHandler.Free(retStream);
            // Keeps the proxy reachable until the reply is freed, so the finalizer cannot release
            // the remote references while the call is in flight.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Reports that a bitmap has been completed.
        /// </summary>
        public void BitmapCompleted(int frameId, int bitmapId, string ripUnitId, bool blackOnly)
        {
            int bufferSize = 9; //Stub Id + Module Id + Function Id 
            // The size is the 9-byte header plus each argument's encoded size. The encode order
            // below must match the decode order in TransactionBitmapServerStub.Receive.
            bufferSize += IntMarshaller.SizeOf(frameId);
            bufferSize += IntMarshaller.SizeOf(bitmapId);
            bufferSize += StringMarshaller.SizeOf(ripUnitId);
            bufferSize += BoolMarshaller.SizeOf(blackOnly);
            ByteStream buffer = mConnectionHandler.Allocate(bufferSize);

            IntMarshaller.Encode(buffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(buffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(buffer.Writer, (int)FunctionID.TRANSACTIONBITMAPSERVER_BITMAP_COMPLETED, mConnectionHandler); //Method ID

            IntMarshaller.Encode(buffer.Writer, frameId, mConnectionHandler);
            IntMarshaller.Encode(buffer.Writer, bitmapId, mConnectionHandler);
            StringMarshaller.Encode(buffer.Writer, ripUnitId, mConnectionHandler);
            BoolMarshaller.Encode(buffer.Writer, blackOnly, mConnectionHandler);

            ByteStream retStream = mConnectionHandler.Send(buffer, true);

            mConnectionHandler.Free(retStream);
            // Keeps the proxy alive until the call completes, as in the other methods.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The TBM has been started.
        /// </summary>
        public void TbmStarted()
        {
            int bufferSize = 9; //Stub Id + Module Id + Function Id 

            ByteStream buffer = mConnectionHandler.Allocate(bufferSize);

            IntMarshaller.Encode(buffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(buffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(buffer.Writer, (int)FunctionID.TRANSACTIONBITMAPSERVER_TBM_STARTED, mConnectionHandler); //Method ID

            ByteStream retStream = mConnectionHandler.Send(buffer, true);

            mConnectionHandler.Free(retStream);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Current processing has been aborted.
        /// </summary>
        public void CurrentProcessingAborted()
        {
            int bufferSize = 9; //Stub Id + Module Id + Function Id 

            ByteStream buffer = mConnectionHandler.Allocate(bufferSize);

            IntMarshaller.Encode(buffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(buffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(buffer.Writer, (int)FunctionID.TRANSACTIONBITMAPSERVER_CURRENT_PROCESSING_ABORTED, mConnectionHandler); //Method ID

            ByteStream retStream = mConnectionHandler.Send(buffer, true);

            mConnectionHandler.Free(retStream);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The black point compensation settings have been set/updated.
        /// </summary>
        public void BlackpointCompensationSet()
        {
            int bufferSize = 9; //Stub Id + Module Id + Function Id 

            ByteStream buffer = mConnectionHandler.Allocate(bufferSize);

            IntMarshaller.Encode(buffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(buffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(buffer.Writer, (int)FunctionID.TRANSACTIONBITMAPSERVER_BLACKPOINT_COMPENSATION_SET, mConnectionHandler); //Method ID

            ByteStream retStream = mConnectionHandler.Send(buffer, true);

            mConnectionHandler.Free(retStream);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The logging procedure has to be started.
        /// </summary>
        public void GenerateLogging()
        {
            int bufferSize = 9; //Stub Id + Module Id + Function Id 

            ByteStream buffer = mConnectionHandler.Allocate(bufferSize);

            IntMarshaller.Encode(buffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(buffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(buffer.Writer, (int)FunctionID.TRANSACTIONBITMAPSERVER_GENERATE_LOGGING, mConnectionHandler); //Method ID

            ByteStream retStream = mConnectionHandler.Send(buffer, true);

            mConnectionHandler.Free(retStream);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The TBM has been stopped.
        /// </summary>
        public void TbmStopped()
        {
            int bufferSize = 9; //Stub Id + Module Id + Function Id 

            ByteStream buffer = mConnectionHandler.Allocate(bufferSize);

            IntMarshaller.Encode(buffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(buffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(buffer.Writer, (int)FunctionID.TRANSACTIONBITMAPSERVER_TBM_STOPPED, mConnectionHandler); //Method ID

            ByteStream retStream = mConnectionHandler.Send(buffer, true);

            mConnectionHandler.Free(retStream);
            GC.KeepAlive(this);
        }

    } // end of class

}
