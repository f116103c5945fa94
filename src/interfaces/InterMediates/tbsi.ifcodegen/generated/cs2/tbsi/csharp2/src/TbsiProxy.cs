/*
 * Client-side representative of a remote ITbsi object. Each call packs the stub id, module id and
 * function id into a buffer from the connection handler, appends the arguments, sends the buffer
 * and blocks for the reply. Any returned interface reference is then decoded into another proxy.
 * The proxy counts how often it has been handed out. ReleaseReferences, called directly or from
 * the finalizer, tells the stub to drop that many references before the handler removes the proxy.
 */
using System;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Tbsi
{
	internal class TbsiProxy : ITbsi, IProxy
	{
		/// <summary>
		/// Starts at 1 for the reference created along with the proxy, and ReleaseReferences sends
		/// the whole count; after two IncreaseReferenceCount calls, for example, the stub is told
		/// to drop 3.
		/// </summary>
		private int mReferenceCount = 1;
		private bool mDisposed;
		private ConnectionHandler mConnectionHandler;
		private readonly IInterfaceBrokers mBrokers;
		private byte mModuleId;
		public int StubId { get; }

		internal TbsiProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
		{
			StubId = stubId;
			mConnectionHandler = connectionHandler;
			mBrokers = brokers;
			mModuleId = mConnectionHandler.GetModuleId("tbsi");
		}

		/// <summary>
		/// Exceptions are swallowed because an exception escaping a finalizer terminates the
		/// process, and sending from the finalizer thread can fail.
		/// </summary>
		~TbsiProxy()
		{
			try
			{
				if(!mDisposed)
				{
					ReleaseReferences();
				}
			}
			catch(Exception )
			{
			}
		}

		public void ReleaseReferences()
		{
			// Set first so the finalizer skips a second release after an explicit call.
			mDisposed = true;

			// When disconnected, no message is sent, but the proxy is still removed from the
			// handler below.
			if(mConnectionHandler.IsConnected)
			{
				// Allocate a stream.
				ByteStream toSend = mConnectionHandler.Allocate(
					4+ // OwnerId
					1+ // ModuleId
					4+ // MessageType
					4  // Remove amount
					);

				// Serialize method into stream.
				IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
				ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
				IntMarshaller.Encode(toSend.Writer, (int)FunctionID.TBSI__REMOVE_REF, mConnectionHandler);

				// RemoveRef method.
				IntMarshaller.Encode(toSend.Writer, mReferenceCount, mConnectionHandler);

				// Send connect. This blocks and gets result stream.
				ByteStream received = mConnectionHandler.Send(toSend, true);

				// Now we need to cleanup the stream.
				mConnectionHandler.Free(received);
			}

			mConnectionHandler.RemoveProxy(StubId);
		}

		public void IncreaseReferenceCount()
		{
			lock(this)
			{
				mReferenceCount++;
			}
		}

		public ConnectionHandler GetConnectionHandler()
		{
			return mConnectionHandler;
		}

		public ITransactionBitmapServer RegisterBitmapClient(ITransactionBitmapClient client, string clientIpAddress)
		{
			ITransactionBitmapServer ReturnValue;
			{
				// The header is 9 bytes (stub id 4, module id 1, function id 4); the client
				// reference adds 4, plus whatever StringMarshaller needs for the address.
				int needed = 4 + 1 + 4;
				needed += TransactionBitmapClientMarshaller.SizeOf(client);
				needed += StringMarshaller.SizeOf(clientIpAddress);

				ByteStream toSend = mConnectionHandler.Allocate(needed);

				// serialize
				IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
				ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
				IntMarshaller.Encode(toSend.Writer, (int)FunctionID.TBSI_REGISTER_BITMAP_CLIENT, mConnectionHandler);
				TransactionBitmapClientMarshaller.Encode(toSend.Writer, client, mConnectionHandler, mBrokers);
				StringMarshaller.Encode(toSend.Writer, clientIpAddress, mConnectionHandler);

				ByteStream received = mConnectionHandler.Send(toSend, true);
				Dus.Assert((received != null), @"The connection was lost unexpectedly during method call but 'Tbsi.RegisterBitmapClient' has a return value or out params!");
				ReturnValue  = TransactionBitmapServerMarshaller.Decode(received.Reader, mConnectionHandler, mBrokers);

				mConnectionHandler.Free(received);
			}

			// Keeps the argument and this proxy reachable until the reply is decoded, so this
			// proxy's finalizer cannot release the stub while the call is in flight.
			GC.KeepAlive(client);
			GC.KeepAlive(this);
			return ReturnValue;
		}

		public ITransactionConfigServer RegisterConfigClient(ITransactionConfigClient client, string clientId)
		{
			ITransactionConfigServer ReturnValue;
			{
				int needed = 4 + 1 + 4;
				needed += TransactionConfigClientMarshaller.SizeOf(client);
				needed += StringMarshaller.SizeOf(clientId);

				ByteStream toSend = mConnectionHandler.Allocate(needed);

				// serialize
				IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
				ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
				IntMarshaller.Encode(toSend.Writer, (int)FunctionID.TBSI_REGISTER_CONFIG_CLIENT, mConnectionHandler);
				TransactionConfigClientMarshaller.Encode(toSend.Writer, client, mConnectionHandler, mBrokers);
				StringMarshaller.Encode(toSend.Writer, clientId, mConnectionHandler);

				ByteStream received = mConnectionHandler.Send(toSend, true);
				Dus.Assert((received != null), @"The connection was lost unexpectedly during method call but 'Tbsi.RegisterConfigClient' has a return value or out params!");
				ReturnValue  = TransactionConfigServerMarshaller.Decode(received.Reader, mConnectionHandler, mBrokers);

				mConnectionHandler.Free(received);
			}

			GC.KeepAlive(client);
			GC.KeepAlive(this);
			return ReturnValue;
		}
	}
}
