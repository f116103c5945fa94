// **********************************************************************
// * File: TransactionBitmapServerStub.cs
// * This file has been auto-generated.  Please edit the corresponding IDL file.
// **********************************************************************

using Ixvera.Proglibs.Dus;

using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Tbsi
{
    /// <summary>
    /// Receives ITransactionBitmapServer calls on the side that owns the implementation. Receive
    /// decodes each request and calls the method of the same name on Instance. The reference count
    /// falls by the amount a proxy sends when it releases its references.
    /// </summary>
    internal class TransactionBitmapServerStub : IStub
    {
        private readonly byte mModuleId;
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Starts at 1, covering the first reference sent when the stub was created.
        /// </summary>
        private int mReferenceCount = 1;

        internal TransactionBitmapServerStub(object key, int id, ConnectionHandler ch,
                                    IInterfaceBrokers brokers, ITransactionBitmapServer instance)
        {
            mModuleId = ch.GetModuleId("tbsi");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }

        internal ITransactionBitmapServer Instance { get; }
        public int Id { get; }
        public object Key { get; }


        /// <summary>
        /// Returns true for every method id; there is no filtering by method.
        /// </summary>
        public bool LogCall(int methodId)
        {
            return true;
        }

        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream retData = null;

            // The proxy writes the stub id, the module byte, the method id and then the arguments.
            // Reading starts at the module byte, which is skipped, so the stream must arrive
            // already past the stub id.
            ByteMarshaller.Decode(data.Reader, ch);
            int receivedMethodId = IntMarshaller.Decode(data.Reader, ch);
            FunctionID methodId = (FunctionID)receivedMethodId;
            switch (methodId)
            {
                case FunctionID.TRANSACTIONBITMAPSERVER__REMOVE_REF:
                    {
                        // The proxy sends its whole accumulated count in one message. For example,
                        // a proxy at 1 that is increased twice sends 3, and the stub drops by 3 at
                        // once.
                        int amount = IntMarshaller.Decode(data.Reader, ch);
                        DecreaseReferenceCountLocked(amount);

                        // Even this call gets an empty reply, because the proxy's Send returns a
                        // reply stream that the proxy then frees.
                        retData = ch.Allocate(0);
                        ch.Free(data);
                    }
                    break;
                   
                case FunctionID.TRANSACTIONBITMAPSERVER_UNREGISTER_CLIENT:
                    {
                        // There are no arguments to read, so the request buffer is released before
                        // the implementation runs.
                        ch.Free(data);
                        Instance.UnregisterClient();

                        const int retDataSize = 0;
                        retData = ch.Allocate(retDataSize);
                    }
                    break;

                case FunctionID.TRANSACTIONBITMAPSERVER_BITMAP_COMPLETED:
                    {
                        // Fields are read in the exact order the proxy's BitmapCompleted wrote
                        // them: two ints, a string, then a bool. A change on one side must be made
                        // on the other as well.
                        int frameId = IntMarshaller.Decode(data.Reader, ch);
                        int bitmapId = IntMarshaller.Decode(data.Reader, ch);
                        string ripUnitId = StringMarshaller.Decode(data.Reader, ch);
                        bool blackOnly = BoolMarshaller.Decode(data.Reader, ch);

                        // The buffer is freed only after every argument is decoded, because the
                        // reader draws from it.
                        ch.Free(data);
                        Instance.BitmapCompleted(frameId, bitmapId, ripUnitId, blackOnly);

                        // Void methods answer with a zero-length buffer, which still serves as the
                        // reply stream that the caller's Send returns.
                        const int retDataSize = 0;
                        retData = ch.Allocate(retDataSize);
                    }
                    break;

                case FunctionID.TRANSACTIONBITMAPSERVER_TBM_STARTED:
                    {
                        ch.Free(data);
                        Instance.TbmStarted();

                        const int retDataSize = 0;
                        retData = ch.Allocate(retDataSize);
                    }
                    break;

                case FunctionID.TRANSACTIONBITMAPSERVER_CURRENT_PROCESSING_ABORTED:
                    {
                        ch.Free(data);
                        Instance.CurrentProcessingAborted();

                        const int retDataSize = 0;
                        retData = ch.Allocate(retDataSize);
                    }
                    break;

                case FunctionID.TRANSACTIONBITMAPSERVER_BLACKPOINT_COMPENSATION_SET:
                    {
                        ch.Free(data);
                        Instance.BlackpointCompensationSet();

                        const int retDataSize = 0;
                        retData = ch.Allocate(retDataSize);
                    }
                    break;

                case FunctionID.TRANSACTIONBITMAPSERVER_GENERATE_LOGGING:
                    {
                        ch.Free(data);
                        Instance.GenerateLogging();

                        const int retDataSize = 0;
                        retData = ch.Allocate(retDataSize);
                    }
                    break;

                case FunctionID.TRANSACTIONBITMAPSERVER_TBM_STOPPED:
                    {
                        ch.Free(data);
                        Instance.TbmStopped();

                        const int retDataSize = 0;
                        retData = ch.Allocate(retDataSize);
                    }
                    break;

                default:
                    // An unknown method id is reported as fatal, and retData stays null if
                    // execution continues past it.
                    Dus.Fatal("Unsupported method: " + receivedMethodId);
                    break;
            }

            return retData;
        }

        public void IncreaseReferenceCount()
        {
            // Adds a single reference, while a release can remove several at once through
            // DecreaseReferenceCount.
            mReferenceCount++;
        }

        public int DecreaseReferenceCount(int amount)
        {
            // Subtracts the released amount and returns what is left. For example, a count of 3
            // minus 3 returns 0; going below zero trips the assertion.
            mReferenceCount -= amount;
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");

            return mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount)
        {
            // Hands the decrease to the connection handler, together with the interface type,
            // instead of calling DecreaseReferenceCount itself.
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(ITransactionBitmapServer));
        }

    } // end of class 
}
