/*
 * Declares the remote interfaces of a bitmap and config service. A caller registers by handing an
 * ITbsi its own callback object and gets back a separate server-side object, one pair for bitmaps
 * and one for config, each with its own UnregisterClient. The broker interface exposes the
 * InterfaceBroker for the Tbsi endpoint.
 */
using Ixvera.Proglibs.Ipc2;
namespace Ixvera.IFace.Tbsi
{
    #region Interfaces
    public interface ITbsi
    {
        /// <summary>
        /// The caller's callback object goes in, and the returned object is the one it uses for
        /// notifications such as BitmapCompleted.
        /// </summary>
        ITransactionBitmapServer RegisterBitmapClient(ITransactionBitmapClient client, string clientIpAddress);
        ITransactionConfigServer RegisterConfigClient(ITransactionConfigClient client, string clientId);
    }
    public interface ITransactionBitmapClient
    {
        void SetBlackpointCompensation(BlackpointCompensation blackpointCompensation);
        /// <summary>
        /// Uses the same frame, bitmap and rip unit triple that BitmapCompleted carries.
        /// </summary>
        void ReleaseBitmap(int frameId, int bitmapId, string ripUnitId);
        void AbortCurrentProcessing();
    }
    public interface ITransactionBitmapServer
    {
        void UnregisterClient();
        void BitmapCompleted(int frameId, int bitmapId, string ripUnitId, bool blackOnly);
        void TbmStarted();
        void CurrentProcessingAborted();
        void BlackpointCompensationSet();
        void GenerateLogging();
        void TbmStopped();
    }
    public interface ITransactionConfigClient
    {
        void SetConfigInfo(ConfigInfo configInfo);
    }
    public interface ITransactionConfigServer
    {
        void UnregisterClient();
        /// <summary>
        /// Returns no value, so config data must reach the registrant through another call;
        /// SetConfigInfo is the one shown that carries a ConfigInfo.
        /// </summary>
        void GetConfigInfo();
    }
    #endregion // Interfaces
    #region Brokers
    public interface IInterfaceBrokers
    {
        InterfaceBroker Tbsi { get; }
    }
    #endregion // Brokers
}
