// **********************************************************************
// * File: TransactionBitmapServerMarshaller.cs
// * This file has been auto-generated.  Please edit the corresponding IDL file.
// **********************************************************************

using System.IO;

using Ixvera.Proglibs.Dus;

using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Tbsi
{
    public static class TransactionBitmapServerMarshaller
    {
        /// <summary>
        /// An interface reference travels as a single 32-bit stub id, which BinaryWriter.Write(int)
        /// writes in 4 bytes, so the size never depends on the value.
        /// </summary>
        public static int SizeOf(ITransactionBitmapServer value)
        {
            return 4;
        }

        public static void Encode(BinaryWriter toSend, ITransactionBitmapServer transactionBitmapServer,
                                  ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // The server side holds the real implementation, so it registers a stub for the
            // object, or reuses the one already made, keyed by the object itself, and sends that
            // stub's id. The client side holds only a proxy and sends back the StubId it was
            // given.
            if (ch.IsServer)
            {
                IStub stub = ch.GetOrCreateStub(transactionBitmapServer, typeof(ITransactionBitmapServer), 
                                               (key, id, handler) => brokers.Tbsi.MakeTransactionBitmapServerStub(key, id, handler, brokers, transactionBitmapServer));

                toSend.Write(stub.Id);
            }
            else
            {
                var proxy = transactionBitmapServer as IProxy;
                
                toSend.Write(proxy.StubId);
            }
        }

        public static ITransactionBitmapServer Decode(BinaryReader data, ConnectionHandler ch,
                                                      IInterfaceBrokers brokers)
        {
            ITransactionBitmapServer instance = null;

            // Mirror of Encode: a client turns the id into a proxy, reusing one already made for
            // that id, while the server looks up its own stub and returns the local instance
            // behind it.
            int stubId = data.ReadInt32();

            if (!ch.IsServer)
            {
                instance = ch.GetOrCreateProxy(stubId,
                                               (id, handler) => brokers.Tbsi.MakeTransactionBitmapServerProxy(id, handler, brokers)) as ITransactionBitmapServer;
            }
            else
            {
                IStub stub = ch.GetStub(stubId);
                instance = brokers.Tbsi.GetTransactionBitmapServerInstance(stub);
            }

            return instance;
        }

    } // end of class 
}
