/*
 * Server-side representative of a client's ITransactionBitmapClient object, created when the
 * server decodes the id sent in RegisterBitmapClient. Each method writes the 9-byte header of stub
 * id, module id and function id, then appends its arguments. It sends the buffer and waits for an
 * empty reply before freeing it. Reference counting follows the same scheme as TbsiProxy: the
 * count is sent in a remove-ref message when the proxy is released or finalized.
 */
using System;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Tbsi
{
	internal class TransactionBitmapClientProxy : ITransactionBitmapClient, IProxy
	{
		/// <summary>
		/// Counts this proxy's share of stub references, 1 at creation plus one per
		/// IncreaseReferenceCount; ReleaseReferences sends the total.
		/// </summary>
		private int mReferenceCount = 1;
		private bool mDisposed;
		private ConnectionHandler mConnectionHandler;
		private readonly IInterfaceBrokers mBrokers;
		private byte mModuleId;
		public int StubId { get; }

		internal TransactionBitmapClientProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
		{
			StubId = stubId;
			mConnectionHandler = connectionHandler;
			mBrokers = brokers;
			mModuleId = mConnectionHandler.GetModuleId("tbsi");
		}

		~TransactionBitmapClientProxy()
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
			// Marks the proxy as released before sending, so the finalizer will not release it a
			// second time.
			mDisposed = true;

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
				IntMarshaller.Encode(toSend.Writer, (int)FunctionID.TRANSACTIONBITMAPCLIENT__REMOVE_REF, mConnectionHandler);

				// RemoveRef method.
				IntMarshaller.Encode(toSend.Writer, mReferenceCount, mConnectionHandler);

				// Send connect. This blocks and gets result stream.
				ByteStream received = mConnectionHandler.Send(toSend, true);

				// Now we need to cleanup the stream.
				mConnectionHandler.Free(received);
			}

			// Runs whether or not the connection is up, so the proxy is removed from the handler
			// in both cases.
			mConnectionHandler.RemoveProxy(StubId);
		}

		public void IncreaseReferenceCount()
		{
			lock(this)
			{
				mReferenceCount++;
			}
		}

		public void SetBlackpointCompensation(BlackpointCompensation blackpointCompensation)
		{
			{
				int needed = 4 + 1 + 4;
				needed += BlackpointCompensationMarshaller.SizeOf(blackpointCompensation);

				ByteStream toSend = mConnectionHandler.Allocate(needed);

				// serialize
				IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
				ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
				IntMarshaller.Encode(toSend.Writer, (int)FunctionID.TRANSACTIONBITMAPCLIENT_SET_BLACKPOINT_COMPENSATION, mConnectionHandler);
				BlackpointCompensationMarshaller.Encode(toSend.Writer, blackpointCompensation, mConnectionHandler);

				ByteStream received = mConnectionHandler.Send(toSend, true);
				mConnectionHandler.Free(received);
			}

			// Keeps this proxy from being finalized, and its release message from being sent,
			// before the call has returned.
			GC.KeepAlive(this);
		}

		public void ReleaseBitmap(int frameId, int bitmapId, string ripUnitId)
		{
			{
				// The 9-byte header plus 4 bytes each for frameId and bitmapId makes 17 bytes
				// before the string.
				int needed = 4 + 1 + 4;
				needed += IntMarshaller.SizeOf(frameId);
				needed += IntMarshaller.SizeOf(bitmapId);
				needed += StringMarshaller.SizeOf(ripUnitId);

				ByteStream toSend = mConnectionHandler.Allocate(needed);

				// serialize
				IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
				ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
				IntMarshaller.Encode(toSend.Writer, (int)FunctionID.TRANSACTIONBITMAPCLIENT_RELEASE_BITMAP, mConnectionHandler);
				IntMarshaller.Encode(toSend.Writer, frameId, mConnectionHandler);
				IntMarshaller.Encode(toSend.Writer, bitmapId, mConnectionHandler);
				StringMarshaller.Encode(toSend.Writer, ripUnitId, mConnectionHandler);

				// The reply is freed without being decoded, since this method returns nothing, but
				// the call still waits for it.
				ByteStream received = mConnectionHandler.Send(toSend, true);
				mConnectionHandler.Free(received);
			}

			GC.KeepAlive(this);
		}

		public void AbortCurrentProcessing()
		{
			{
				int needed = 4 + 1 + 4;

				ByteStream toSend = mConnectionHandler.Allocate(needed);

				// serialize
				IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
				ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
				IntMarshaller.Encode(toSend.Writer, (int)FunctionID.TRANSACTIONBITMAPCLIENT_ABORT_CURRENT_PROCESSING, mConnectionHandler);

				ByteStream received = mConnectionHandler.Send(toSend, true);
				mConnectionHandler.Free(received);
			}

			GC.KeepAlive(this);
		}
	}
}
