/*
 * Server-side endpoint for an ITbsi object. Receive decodes the function id from an incoming
 * buffer, unpacks the arguments, calls the wrapped instance and builds a reply buffer sized from
 * the marshallers. It also answers the connect handshake with a reference to the instance plus its
 * version string. It counts references that proxies give back through remove-ref messages.
 */
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Tbsi
{
	internal class TbsiStub : IStub
	{
		private readonly byte mModuleId;
		private readonly ConnectionHandler mConnection;
		private readonly IInterfaceBrokers mBrokers;
		private int mReferenceCount = 1;
		/// <summary>
		/// Sent in the connect reply, where the connector asserts that it equals the connector's
		/// own client version.
		/// </summary>
		private const string SERVER_VERSION = "1.1.0";

		internal TbsiStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ITbsi instance)
		{
			mModuleId = ch.GetModuleId("tbsi");
			Key = key;
			Id = id;
			mConnection = ch;
			mBrokers = brokers;
			Instance = instance;
		}

		internal ITbsi Instance { get; }

		public int Id { get; }
		public object Key { get; }

		public bool LogCall(int methodId)
		{
			return true;
		}

		public ByteStream Receive(ByteStream data, ConnectionHandler ch)
		{

			ByteStream toSend = null;

			// Reads past the module id byte that the proxy writes after the stub id; the value is
			// not used here.
			ByteMarshaller.Decode(data.Reader, ch);

			int MethodId = IntMarshaller.Decode(data.Reader, ch);
			FunctionID method = (FunctionID)(MethodId);
			switch(method)
			{

				case FunctionID.TBSI__CONNECT:
				{
					int neededSize = 0;
					neededSize += TbsiMarshaller.SizeOf(Instance);
					neededSize += StringMarshaller.SizeOf(SERVER_VERSION);

					toSend = ch.Allocate(neededSize);
					// The connect request carries nothing more to read, so it is freed before the
					// reply is written.
					ch.Free(data);

					// serialize
					TbsiMarshaller.Encode(toSend.Writer, Instance, ch, mBrokers);
					StringMarshaller.Encode(toSend.Writer, SERVER_VERSION, ch);
				}
				break;

				case FunctionID.TBSI__REMOVE_REF:
				{
					int amount = IntMarshaller.Decode(data.Reader, ch);

					DecreaseReferenceCountLocked(amount);

					// Remove-ref replies carry no payload; the empty buffer answers the proxy's
					// blocking Send.
					toSend = ch.Allocate(0);
					ch.Free(data);
				}
				break;

				case FunctionID.TBSI_REGISTER_BITMAP_CLIENT:
				{
					// unserialize
					ITransactionBitmapClient client = TransactionBitmapClientMarshaller.Decode(data.Reader, ch, mBrokers);
					string clientIpAddress = StringMarshaller.Decode(data.Reader, ch);
					// The request buffer is freed before the instance is called, so it is not held
					// while the call runs.
					ch.Free(data);

					ITransactionBitmapServer retval = Instance.RegisterBitmapClient(client, clientIpAddress);

					int neededSize = 0;
					neededSize += TransactionBitmapServerMarshaller.SizeOf(retval);

					toSend = ch.Allocate(neededSize);

					// serialize
					TransactionBitmapServerMarshaller.Encode(toSend.Writer, retval, ch, mBrokers);
				}
				break;

				case FunctionID.TBSI_REGISTER_CONFIG_CLIENT:
				{
					// unserialize
					ITransactionConfigClient client = TransactionConfigClientMarshaller.Decode(data.Reader, ch, mBrokers);
					string clientId = StringMarshaller.Decode(data.Reader, ch);
					ch.Free(data);

					ITransactionConfigServer retval = Instance.RegisterConfigClient(client, clientId);

					int neededSize = 0;
					neededSize += TransactionConfigServerMarshaller.SizeOf(retval);

					toSend = ch.Allocate(neededSize);

					// serialize
					TransactionConfigServerMarshaller.Encode(toSend.Writer, retval, ch, mBrokers);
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
			mConnection.DecreaseStubReferenceCount(this, amount, typeof(ITbsi));
		}
	}
}
