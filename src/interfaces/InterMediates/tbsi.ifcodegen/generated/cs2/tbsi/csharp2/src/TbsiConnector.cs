using System.Collections.Generic;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Tbsi
{
	/// <summary>
	/// A static facade over the single connector of this process, which serves ITbsi and also opens
	/// client connections to it.
	/// </summary>
	public class TbsiConnector : Connector
	{
	    public static void RegisterServer(ITbsi instance)
		{
			RegisterServerUsingBrokers(instance, false, new InterfaceBrokers());
		}

		public static void RegisterServer(ITbsi instance, bool allowRemote)
		{
			RegisterServerUsingBrokers(instance, allowRemote, new InterfaceBrokers());
		}

		public static void RegisterServerUsingBrokers(ITbsi instance, IInterfaceBrokers brokers)
		{
		    RegisterServerUsingBrokers(instance, false, brokers);
		}

		public static void RegisterServerUsingBrokers(ITbsi instance, bool allowRemote, IInterfaceBrokers brokers)
		{
			sInstance.SetProtocolChksum("6A5EC6E5B4AB0D5A04724E115C1A475D");
			List<string> extraIdentifierComponents = new List<string>();
			// This is the same server name and component as ConnectUsingBrokers uses, so both must
			// change together or clients will not find this server.
			extraIdentifierComponents.Add("tbsi");
			// Each connection's stub for instance comes from brokers, so a caller can swap in its
			// own broker to make or observe stubs.
			sInstance.RegisterServerImpl("TBSI", allowRemote, typeof(ITbsi),
				instance, (object key, int id, ConnectionHandler ch) => { return brokers.Tbsi.MakeTbsiStub(key, id, ch, brokers, instance); }, extraIdentifierComponents);
		}

		public static void UnregisterServer()
		{
			sInstance.UnregisterServerImpl();
		}

		// The connector which can be referenced statically
		private static TbsiConnector sInstance = new TbsiConnector();

		//----------------------------------------------
		// Create a connection and return a proxy to it
		// (assume server is on the same machine)
		//----------------------------------------------
		private const string CLIENT_VERSION = "1.1.0";

		public static ITbsi Connect()
		{
			return ConnectUsingBrokers(null, new InterfaceBrokers());
		}

		//----------------------------------------------
		// Create a connection and return a proxy to it
		// (given the name of the server host)
		//----------------------------------------------
		public static ITbsi Connect(string host)
		{
			return ConnectUsingBrokers(host, new InterfaceBrokers());
		}

		//----------------------------------------------
		// Create a connection and return a proxy to it
		// (assume server is on the same machine)
		//----------------------------------------------
		public static ITbsi ConnectUsingBrokers(IInterfaceBrokers brokers)
		{
			return ConnectUsingBrokers(null, brokers);
		}

		//----------------------------------------------
		// Create a connection and return a proxy to it
		// (given the name of the server host)
		//----------------------------------------------
		public static ITbsi ConnectUsingBrokers(string host, IInterfaceBrokers brokers)
		{
			List<string> extraIdentifierComponents = new List<string>();
			extraIdentifierComponents.Add("tbsi");
			ConnectionHandler ch = sInstance.ConnectImpl("TBSI", host, extraIdentifierComponents);

			// Create a stream
			ByteStream toSend = ch.Allocate(
				4+ // OwnerId
				1+ // ModuleId
				4  // Function Id
				);

			// Serialize method into stream
			IntMarshaller.Encode(toSend.Writer, 0, ch);
			// These fill the 9 bytes allocated above: 4 for owner id 0, 1 for module id 0, and 4
			// for the function id.
			ByteMarshaller.Encode(toSend.Writer, (byte)0, ch);
			IntMarshaller.Encode(toSend.Writer, (int)FunctionID.TBSI__CONNECT, ch); // the method

			// Send connect (this blocks) and get result stream
			ByteStream received = ch.Send(toSend, true);

			// The reply holds the proxy first and then the server's version string, and it must be
			// decoded in that order.
			ITbsi proxy = TbsiMarshaller.Decode(received.Reader, ch, brokers);			
			string serverVersion = StringMarshaller.Decode(received.Reader, ch);

			// Now we can cleanup the stream
			ch.Free(received);

			// Versions must match exactly. The received stream is already freed when this check
			// fails.
			Dus.Assert(serverVersion == CLIENT_VERSION, "Server version differs from client version (" + serverVersion + " != " + CLIENT_VERSION + ")");
			return proxy;
		}

		//-------------------
		// Disconnect
		//-------------------
		public static void Disconnect(ITbsi connectorProxy)
		{
			// Only a proxy returned by Connect works here. Any other ITbsi fails the cast with
			// InvalidCastException, and null throws NullReferenceException.
			sInstance.DisconnectImpl(((TbsiProxy)connectorProxy).GetConnectionHandler());
		}
	}
}
