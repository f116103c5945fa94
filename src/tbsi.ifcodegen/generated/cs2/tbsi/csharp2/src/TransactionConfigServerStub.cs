// **********************************************************************
// * File: TransactionConfigServerStub.cs
// * This file has been auto-generated.  Please edit the corresponding IDL file.
// **********************************************************************

using Ixvera.Proglibs.Dus;

using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Tbsi
{
    /// <summary>
    /// Receives ITransactionConfigServer calls on the server. Receive maps UNREGISTER_CLIENT and
    /// GET_CONFIG_INFO to the same methods on Instance, neither of which takes arguments or returns
    /// a value, and also handles the reference-release message.
    /// </summary>
    internal class TransactionConfigServerStub : IStub
    {
        private readonly byte mModuleId;
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Starts at one for the reference that caused the stub to be created.
        /// </summary>
        private int mReferenceCount = 1;

        internal TransactionConfigServerStub(object key, int id, ConnectionHandler ch,
                                    IInterfaceBrokers brokers, ITransactionConfigServer instance)
        {
            mModuleId = ch.GetModuleId("tbsi");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }

        internal ITransactionConfigServer Instance { get; }
        public int Id { get; }
        public object Key { get; }


        public bool LogCall(int methodId)
        {
            return true;
        }

        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream retData = null;

            // The stream is positioned at the module byte, which is read and dropped before the
            // method id is read.
            ByteMarshaller.Decode(data.Reader, ch);
            int receivedMethodId = IntMarshaller.Decode(data.Reader, ch);
            FunctionID methodId = (FunctionID)receivedMethodId;
            switch (methodId)
            {
                case FunctionID.TRANSACTIONCONFIGSERVER__REMOVE_REF:
                    {
                        // The count a proxy reports on release, covering all the references it
                        // held.
                        int amount = IntMarshaller.Decode(data.Reader, ch);
                        DecreaseReferenceCountLocked(amount);

                        // The empty reply is allocated, then the request buffer is freed now that
                        // nothing more is read from it.
                        retData = ch.Allocate(0);
                        ch.Free(data);
                    }
                    break;
                   
                case FunctionID.TRANSACTIONCONFIGSERVER_UNREGISTER_CLIENT:
                    {
                        ch.Free(data);
                        Instance.UnregisterClient();

                        const int retDataSize = 0;
                        retData = ch.Allocate(retDataSize);
                    }
                    break;

                // The reply carries no data, because GetConfigInfo is void on both sides.
                case FunctionID.TRANSACTIONCONFIGSERVER_GET_CONFIG_INFO:
                    {
                        ch.Free(data);
                        Instance.GetConfigInfo();

                        const int retDataSize = 0;
                        retData = ch.Allocate(retDataSize);
                    }
                    break;

                default:
                    // Any other method id is treated as fatal.
                    Dus.Fatal("Unsupported method: " + receivedMethodId);
                    break;
            }

            return retData;
        }

        public void IncreaseReferenceCount()
        {
            mReferenceCount++;
        }

        public int DecreaseReferenceCount(int amount)
        {
            // Removes several references at once. For example, 4 minus 1 returns 3, and a negative
            // result trips the assertion.
            mReferenceCount -= amount;
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");

            return mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount)
        {
            // The decrease is delegated to the connection, which is given this stub and its
            // interface type.
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(ITransactionConfigServer));
        }

    } // end of class 
}
