/*
 * Writes an ITbsi reference as a 4-byte id and reads it back. The client writes the stub id its
 * proxy points at, and turns received ids into proxies. The server creates or reuses a stub for
 * its local object, and turns received ids back into that object.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Tbsi
{
	public static class TbsiMarshaller
	{
		public static int SizeOf(ITbsi value)
		{
			return 4;
		}


		public static void Encode(BinaryWriter toSend, ITbsi tbsi, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			if(!ch.IsServer)
			{
				IProxy proxy = tbsi as IProxy;

				toSend.Write(proxy.StubId);
			}
			else
			{
				IStub stub = ch.GetOrCreateStub(tbsi, typeof(ITbsi), (key, id, handler) => { return brokers.Tbsi.MakeTbsiStub(key, id, handler, brokers, tbsi); });
				toSend.Write(stub.Id);
			}
		}

		public static ITbsi Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			ITbsi instance = null;

			int id = data.ReadInt32();

			if(!ch.IsServer)
			{
				instance = ch.GetOrCreateProxy(id, (stubId, handler) => { return brokers.Tbsi.MakeTbsiProxy(stubId, handler, brokers); }) as ITbsi;
			}
			else
			{
				IStub stub = ch.GetStub(id);
				instance = brokers.Tbsi.GetTbsiInstance(stub);
			}

			return instance;
		}
	}
}
