/*
 * Builds the concrete proxy and stub objects for five remote interfaces, and recovers the local
 * object behind a stub. Each interface has three methods. A proxy factory is used when an incoming
 * id is decoded on the side that does not own the object. A stub factory is used when an owned
 * object is first sent. An accessor unwraps a stub back to its instance. Marshallers and
 * connectors reach these methods through IInterfaceBrokers.Tbsi. Every method is virtual, so a
 * subclass can supply its own proxy or stub types.
 */
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Tbsi
{
	public class InterfaceBroker 
	{
		public virtual IProxy MakeTbsiProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			// The proxy only records the stub id, handler and brokers; it sends nothing until one
			// of its methods is called.
			return new TbsiProxy(id, ch, brokers);
		}

		public virtual IStub MakeTbsiStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ITbsi instance)
		{		
			return new TbsiStub(key, id, ch, brokers, instance);
		}

		public virtual ITbsi GetTbsiInstance(IStub stub)
		{
			// The cast requires a TbsiStub; a stub of any other interface throws
			// InvalidCastException, so the id the caller decoded must belong to an ITbsi object.
			return ((TbsiStub)stub).Instance;
		}

		public virtual IProxy MakeTransactionBitmapClientProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new TransactionBitmapClientProxy(id, ch, brokers);
		}

		public virtual IStub MakeTransactionBitmapClientStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ITransactionBitmapClient instance)
		{		
			return new TransactionBitmapClientStub(key, id, ch, brokers, instance);
		}

		public virtual ITransactionBitmapClient GetTransactionBitmapClientInstance(IStub stub)
		{
			return ((TransactionBitmapClientStub)stub).Instance;
		}

		public virtual IProxy MakeTransactionConfigClientProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new TransactionConfigClientProxy(id, ch, brokers);
		}

		public virtual IStub MakeTransactionConfigClientStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ITransactionConfigClient instance)
		{		
			return new TransactionConfigClientStub(key, id, ch, brokers, instance);
		}

		public virtual ITransactionConfigClient GetTransactionConfigClientInstance(IStub stub)
		{
			return ((TransactionConfigClientStub)stub).Instance;
		}

		public virtual IProxy MakeTransactionBitmapServerProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new TransactionBitmapServerProxy(id, ch, brokers);
		}

		public virtual IStub MakeTransactionBitmapServerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ITransactionBitmapServer instance)
		{		
			return new TransactionBitmapServerStub(key, id, ch, brokers, instance);
		}

		public virtual ITransactionBitmapServer GetTransactionBitmapServerInstance(IStub stub)
		{
			return ((TransactionBitmapServerStub)stub).Instance;
		}

		public virtual IProxy MakeTransactionConfigServerProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new TransactionConfigServerProxy(id, ch, brokers);
		}

		public virtual IStub MakeTransactionConfigServerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ITransactionConfigServer instance)
		{		
			return new TransactionConfigServerStub(key, id, ch, brokers, instance);
		}

		public virtual ITransactionConfigServer GetTransactionConfigServerInstance(IStub stub)
		{
			return ((TransactionConfigServerStub)stub).Instance;
		}
	}
}
