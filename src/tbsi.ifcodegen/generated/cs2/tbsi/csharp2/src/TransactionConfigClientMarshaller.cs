// **********************************************************************
// * File: TransactionConfigClientMarshaller.cs
// * This file has been auto-generated.  Please edit the corresponding IDL file.
// **********************************************************************

using System.IO;

using Ixvera.Proglibs.Dus;

using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Tbsi
{
    public static class TransactionConfigClientMarshaller
    {
        /// <summary>
        /// The same 4-byte stub id as the other interface marshallers.
        /// </summary>
        public static int SizeOf(ITransactionConfigClient value)
        {
            return 4;
        }

        public static void Encode(BinaryWriter toSend, ITransactionConfigClient transactionConfigClient,
                                  ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // The roles are reversed here. The client owns the implementation and gets the stub,
            // while the server only ever holds a proxy and writes back its StubId.
            if (ch.IsServer)
            {
                var proxy = transactionConfigClient as IProxy;
                
                toSend.Write(proxy.StubId);
            }
            else
            {
                IStub stub = ch.GetOrCreateStub(transactionConfigClient, typeof(ITransactionConfigClient), 
                                               (key, id, handler) => brokers.Tbsi.MakeTransactionConfigClientStub(key, id, handler, brokers, transactionConfigClient));

                toSend.Write(stub.Id);
            }
        }

        public static ITransactionConfigClient Decode(BinaryReader data, ConnectionHandler ch,
                                                      IInterfaceBrokers brokers)
        {
            ITransactionConfigClient instance = null;

            int stubId = data.ReadInt32();

            // The server turns an incoming id into a proxy, creating it the first time it sees the
            // id, and the client resolves the id to its own stub and returns the local object. An
            // id written from a stub on one side must be read as a proxy on the other, so Encode
            // and Decode have to keep the same pairing.
            if (ch.IsServer)
            {
                instance = ch.GetOrCreateProxy(stubId,
                                               (id, handler) => brokers.Tbsi.MakeTransactionConfigClientProxy(id, handler, brokers)) as ITransactionConfigClient;
            }
            else
            {
                IStub stub = ch.GetStub(stubId);
                instance = brokers.Tbsi.GetTransactionConfigClientInstance(stub);
            }

            return instance;
        }

    } // end of class 
}
