/*
 * Client-side endpoint that receives calls from the server for a local ITransactionBitmapClient.
 * Receive reads the function id, decodes any arguments, frees the request, calls the wrapped
 * instance and returns an empty reply. Remove-ref messages from the server's proxy lower the
 * reference count through the connection handler. An unknown function id is reported through
 * Dus.Fatal.
 */
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Tbsi
{
	internal class TransactionBitmapClientStub : IStub
	{
		private readonly byte mModuleId;
		private readonly ConnectionHandler mConnection;
		private readonly IInterfaceBrokers mBrokers;
		/// <summary>
		/// Starts at 1 when the stub is created, and DecreaseReferenceCount asserts that it is not
		/// negative after subtracting; 1 minus a released count of 2, for example, trips the
		/// assert.
		/// </summary>
		private int mReferenceCount = 1;

		internal TransactionBitmapClientStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ITransactionBitmapClient instance)
		{
			mModuleId = ch.GetModuleId("tbsi");
			Key = key;
			Id = id;
			mConnection = ch;
			mBrokers = brokers;
			Instance = instance;
		}

		internal ITransactionBitmapClient Instance { get; }

		public int Id { get; }
		public object Key { get; }

		public bool LogCall(int methodId)
		{
			return true;
		}

		public ByteStream Receive(ByteStream data, ConnectionHandler ch)
		{

			ByteStream toSend = null;

			ByteMarshaller.Decode(data.Reader, ch);

			int MethodId = IntMarshaller.Decode(data.Reader, ch);
			FunctionID method = (FunctionID)(MethodId);
			switch(method)
			{

				case FunctionID.TRANSACTIONBITMAPCLIENT__REMOVE_REF:
				{
					int amount = IntMarshaller.Decode(data.Reader, ch);

					DecreaseReferenceCountLocked(amount);

					toSend = ch.Allocate(0);
					ch.Free(data);
				}
				break;

				case FunctionID.TRANSACTIONBITMAPCLIENT_SET_BLACKPOINT_COMPENSATION:
				{
					// unserialize
					BlackpointCompensation blackpointCompensation = BlackpointCompensationMarshaller.Decode(data.Reader, ch);
					ch.Free(data);

					Instance.SetBlackpointCompensation(blackpointCompensation);

					int neededSize = 0;

					// Void methods still reply, with a zero-size buffer.
					toSend = ch.Allocate(neededSize);
				}
				break;

				case FunctionID.TRANSACTIONBITMAPCLIENT_RELEASE_BITMAP:
				{
					// unserialize
					int frameId = IntMarshaller.Decode(data.Reader, ch);
					int bitmapId = IntMarshaller.Decode(data.Reader, ch);
					string ripUnitId = StringMarshaller.Decode(data.Reader, ch);
					ch.Free(data);

					Instance.ReleaseBitmap(frameId, bitmapId, ripUnitId);

					int neededSize = 0;

					toSend = ch.Allocate(neededSize);
				}
				break;

				case FunctionID.TRANSACTIONBITMAPCLIENT_ABORT_CURRENT_PROCESSING:
				{
					// There are no arguments to decode, so the request is freed at once.
					ch.Free(data);

					Instance.AbortCurrentProcessing();

					int neededSize = 0;

					toSend = ch.Allocate(neededSize);
				}
				break;


				default:
				{
					Dus.Fatal(@"Unsupported method: " + MethodId);
					toSend = null;
				}
				break;
			}

			return toSend;
		}

		public void IncreaseReferenceCount()
		{
			mReferenceCount++;
		}

		public int DecreaseReferenceCount(int amount)
		{
			mReferenceCount -= amount;
			Dus.Assert((mReferenceCount >= 0), "Negative reference count");
			return mReferenceCount;
		}

		private void DecreaseReferenceCountLocked(int amount)
		{
			// The decrement goes through the connection handler with this stub and its interface
			// type, rather than changing mReferenceCount directly.
			mConnection.DecreaseStubReferenceCount(this, amount, typeof(ITransactionBitmapClient));
		}
	}
}
