// **********************************************************************
// * File: TransactionConfigServerMarshaller.cs
// * This file has been auto-generated.  Please edit the corresponding IDL file.
// **********************************************************************

using System.IO;

using Ixvera.Proglibs.Dus;

using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Tbsi
{
    public static class TransactionConfigServerMarshaller
    {
        /// <summary>
        /// Any reference to this interface is encoded as a 4-byte stub id.
        /// </summary>
        public static int SizeOf(ITransactionConfigServer value)
        {
            return 4;
        }

        public static void Encode(BinaryWriter toSend, ITransactionConfigServer transactionConfigServer,
                                  ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // The server owns the implementation and sends the id of a stub it gets or creates for
            // it. A client passing the interface back can only hold a proxy, so it sends the
            // proxy's StubId.
            if (ch.IsServer)
            {
                IStub stub = ch.GetOrCreateStub(transactionConfigServer, typeof(ITransactionConfigServer), 
                                               (key, id, handler) => brokers.Tbsi.MakeTransactionConfigServerStub(key, id, handler, brokers, transactionConfigServer));

                toSend.Write(stub.Id);
            }
            else
            {
                var proxy = transactionConfigServer as IProxy;
                
                toSend.Write(proxy.StubId);
            }
        }

        public static ITransactionConfigServer Decode(BinaryReader data, ConnectionHandler ch,
                                                      IInterfaceBrokers brokers)
        {
            ITransactionConfigServer instance = null;

            int stubId = data.ReadInt32();

            // A client receiving an id gets or creates a proxy for it, while the server maps the
            // id back to its stub and returns the local implementation.
            if (!ch.IsServer)
            {
                instance = ch.GetOrCreateProxy(stubId,
                                               (id, handler) => brokers.Tbsi.MakeTransactionConfigServerProxy(id, handler, brokers)) as ITransactionConfigServer;
            }
            else
            {
                IStub stub = ch.GetStub(stubId);
                instance = brokers.Tbsi.GetTransactionConfigServerInstance(stub);
            }

            return instance;
        }

    } // end of class 
}
