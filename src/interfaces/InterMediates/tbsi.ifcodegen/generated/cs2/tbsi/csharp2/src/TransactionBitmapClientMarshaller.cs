/*
 * Encodes ITransactionBitmapClient references as 4-byte ids with the sides reversed from
 * TbsiMarshaller, because this object lives in the client process. The server writes the stub id
 * of the proxy it holds and turns received ids into proxies. The client creates or reuses a stub
 * for its local object and turns ids back into that object.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Tbsi
{
	public static class TransactionBitmapClientMarshaller
	{
		public static int SizeOf(ITransactionBitmapClient value)
		{
            return 4;
		}

		public static void Encode(BinaryWriter toSend, ITransactionBitmapClient transactionBitmapClient, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			if(ch.IsServer)
			{
				IProxy proxy = transactionBitmapClient as IProxy;
				toSend.Write(proxy.StubId);
			}
			else
			{
				IStub stub = ch.GetOrCreateStub(transactionBitmapClient, typeof(ITransactionBitmapClient), (key, id, handler) => { return brokers.Tbsi.MakeTransactionBitmapClientStub(key, id, handler, brokers, transactionBitmapClient); });
				toSend.Write(stub.Id);
			}
		}

		public static ITransactionBitmapClient Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			ITransactionBitmapClient instance = null;

			int id = data.ReadInt32();
			if(ch.IsServer)
			{
				instance = ch.GetOrCreateProxy(id, (stubId, handler) => { return brokers.Tbsi.MakeTransactionBitmapClientProxy(stubId, handler, brokers); }) as ITransactionBitmapClient;
			}
			else
			{
				IStub stub = ch.GetStub(id);
				instance = brokers.Tbsi.GetTransactionBitmapClientInstance(stub);
			}

			return instance;
		}
	}
}
