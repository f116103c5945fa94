/*
 * Defines the data exchanged over the Tbsi IPC link and the static marshallers that turn it into
 * bytes. ConfigInfo is a mutable settings record with field-wise equality and hashing.
 * ConfigInfoMarshaller writes its five fields in a fixed order by delegating to per-type
 * marshallers, and Decode must read them in that same order. Both enums travel as 32-bit integers.
 * FunctionID gives a fixed number to each interface method, plus a connect entry and a remove-ref
 * entry for each interface.
 */
using System;
using System.IO;
using System.Text;
using Ixvera.Proglibs.Ipc2;
namespace Ixvera.IFace.Tbsi
{
    /// <summary>
    /// Two instances are equal when all five properties match, whether or not they are the same
    /// object.
    /// </summary>
    public class ConfigInfo
    {
        public bool Licensed { get; set; } = false;
        public string SraVersion { get; set; } = "";
        public int MaxXSize { get; set; } = 0;
        public int MaxZSize { get; set; } = 0;
        /// <summary>
        /// Orca is the enum's zero value, so a fresh instance matches what a zero Int32 decodes to.
        /// </summary>
        public BitmapFormat BitmapFormat { get; set; } = BitmapFormat.Orca;
        public ConfigInfo()
        {
        }
        /// <summary>
        /// Reads orig's properties without a null check, so orig must not be null.
        /// </summary>
        public ConfigInfo(ConfigInfo orig)
        {
            Licensed = orig.Licensed;
            SraVersion = orig.SraVersion;
            MaxXSize = orig.MaxXSize;
            MaxZSize = orig.MaxZSize;
            BitmapFormat = orig.BitmapFormat;
        }
        /// <summary>
        /// XORs the property hashes and skips a null SraVersion, so instances equal under operator
        /// == hash alike. Because int hashes are the value itself, equal sizes cancel: MaxXSize 100
        /// and MaxZSize 100 give 100 ^ 100 = 0. The hash reads mutable properties, so changing an
        /// instance stored as a dictionary key makes it unfindable.
        /// </summary>
        public override int GetHashCode()
        {
            int w = 0;
            w ^= Licensed.GetHashCode();
            if (SraVersion != null)
            {
                w ^= SraVersion.GetHashCode();
            }
            w ^= MaxXSize.GetHashCode();
            w ^= MaxZSize.GetHashCode();
            w ^= BitmapFormat.GetHashCode();
            return w;
        }
        /// <summary>
        /// The is test rules out null and other types before the cast.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ConfigInfo && this == (ConfigInfo)obj;
        }
        static public bool operator ==(ConfigInfo lhs, ConfigInfo rhs)
        {
            // The object casts force reference comparison; without them this operator would call
            // itself recursively.
            if ((object)lhs == (object)rhs)
            {
                return true;
            }
            // Both null was caught above, so here exactly one null means unequal.
            if ((object)lhs == null || (object)rhs == null)
            {
                return false;
            }
            // String == compares contents, so two null SraVersion values count as equal.
            return lhs.Licensed == rhs.Licensed
                  && lhs.SraVersion == rhs.SraVersion
                  && lhs.MaxXSize == rhs.MaxXSize
                  && lhs.MaxZSize == rhs.MaxZSize
                  && lhs.BitmapFormat == rhs.BitmapFormat;
        }
        static public bool operator !=(ConfigInfo lhs, ConfigInfo rhs)
        {
            // Defined through == so the two operators cannot disagree.
            return !(lhs == rhs);
        }
        /// <summary>
        /// For example, Licensed true, SraVersion null, sizes 100 and 200 and Orca give
        /// "ConfigInfo; licensed=True; sra_version='none'; max_x_size=100; max_z_size=200;
        /// bitmap_format=Orca".
        /// </summary>
        public override String ToString()
        {
            StringBuilder w = new StringBuilder();
            w.Append("ConfigInfo");
            w.Append("; licensed=");
            w.Append(Licensed.ToString());
            if (SraVersion != null)
            {
                w.Append("; sra_version=");
                w.Append(SraVersion);
            }
            else
            {
                w.Append("; sra_version='none'");
            }
            w.Append("; max_x_size=");
            w.Append(MaxXSize.ToString());
            w.Append("; max_z_size=");
            w.Append(MaxZSize.ToString());
            w.Append("; bitmap_format=");
            w.Append(BitmapFormat.ToString());
            return w.ToString();
        }
    }
    public static class ConfigInfoMarshaller
    {
        /// <summary>
        /// Sums the encoded size of each field Encode writes; value must be non-null.
        /// </summary>
        public static int SizeOf(ConfigInfo value)
        {
            return BoolMarshaller.SizeOf(value.Licensed)
                 + StringMarshaller.SizeOf(value.SraVersion)
                 + IntMarshaller.SizeOf(value.MaxXSize)
                 + IntMarshaller.SizeOf(value.MaxZSize)
                 + BitmapFormatMarshaller.SizeOf(value.BitmapFormat);
        }
        /// <summary>
        /// The call order here defines the wire layout, so adding or reordering a field means
        /// changing Decode and SizeOf to match.
        /// </summary>
        public static void Encode(BinaryWriter toSend, ConfigInfo item, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            BoolMarshaller.Encode(toSend, item.Licensed, ch);
            StringMarshaller.Encode(toSend, item.SraVersion, ch);
            IntMarshaller.Encode(toSend, item.MaxXSize, ch);
            IntMarshaller.Encode(toSend, item.MaxZSize, ch);
            BitmapFormatMarshaller.Encode(toSend, item.BitmapFormat, ch);
        }
        public static ConfigInfo Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // Object initializer assignments run in textual order, so the reads consume the stream
            // in the same sequence Encode wrote it.
            return new ConfigInfo
            {
                Licensed = BoolMarshaller.Decode(data, ch),
                SraVersion = StringMarshaller.Decode(data, ch),
                MaxXSize = IntMarshaller.Decode(data, ch),
                MaxZSize = IntMarshaller.Decode(data, ch),
                BitmapFormat = BitmapFormatMarshaller.Decode(data, ch)
            };
        }
    }
    public enum BitmapFormat : int
    {
        Orca = 0,
        /// <summary>
        /// Gets the value 1 by implicit numbering.
        /// </summary>
        Niagara
    }
    public static class BitmapFormatMarshaller
    {
        public static int SizeOf(BitmapFormat value)
        {
            // Always four bytes, whatever the value.
            return sizeof(Int32);
        }
        public static void Encode(BinaryWriter toSend, BitmapFormat value, ConnectionHandler ch)
        {
            toSend.Write((Int32)value);
        }
        public static BitmapFormat Decode(BinaryReader data, ConnectionHandler ch)
        {
            // The cast has no range check, so an integer such as 7 yields a BitmapFormat outside
            // the named members.
            return (BitmapFormat)data.ReadInt32();
        }
    }
    public enum BlackpointCompensation : int
    {
        None = 0,
        /// <summary>
        /// Adobe is 1 and Ixvera 2 by implicit numbering; these integers are what get encoded.
        /// </summary>
        Adobe,
        Ixvera
    }
    public static class BlackpointCompensationMarshaller
    {
        public static int SizeOf(BlackpointCompensation value)
        {
            return sizeof(Int32);
        }
        public static void Encode(BinaryWriter toSend, BlackpointCompensation value, ConnectionHandler ch)
        {
            toSend.Write((Int32)value);
        }
        public static BlackpointCompensation Decode(BinaryReader data, ConnectionHandler ch)
        {
            // As with BitmapFormat, an unnamed integer is cast through unchanged.
            return (BlackpointCompensation)data.ReadInt32();
        }
    }
    #region Enums
    /// <summary>
    /// Every entry has an explicit value, so renaming or reordering entries leaves their numbers
    /// unchanged.
    /// </summary>
    public enum FunctionID
    {
        TBSI__CONNECT = 0,
        TBSI__REMOVE_REF = 1,
        TBSI_REGISTER_BITMAP_CLIENT = 2,
        TBSI_REGISTER_CONFIG_CLIENT = 3,
        TRANSACTIONBITMAPCLIENT__REMOVE_REF = 4,
        TRANSACTIONBITMAPCLIENT_SET_BLACKPOINT_COMPENSATION = 5,
        TRANSACTIONBITMAPCLIENT_RELEASE_BITMAP = 6,
        TRANSACTIONBITMAPCLIENT_ABORT_CURRENT_PROCESSING = 7,
        TRANSACTIONCONFIGCLIENT__REMOVE_REF = 8,
        TRANSACTIONCONFIGCLIENT_SET_CONFIG_INFO = 9,
        TRANSACTIONBITMAPSERVER__REMOVE_REF = 10,
        TRANSACTIONBITMAPSERVER_UNREGISTER_CLIENT = 11,
        TRANSACTIONBITMAPSERVER_BITMAP_COMPLETED = 12,
        TRANSACTIONBITMAPSERVER_TBM_STARTED = 13,
        TRANSACTIONBITMAPSERVER_CURRENT_PROCESSING_ABORTED = 14,
        TRANSACTIONBITMAPSERVER_BLACKPOINT_COMPENSATION_SET = 15,
        TRANSACTIONBITMAPSERVER_GENERATE_LOGGING = 16,
        TRANSACTIONBITMAPSERVER_TBM_STOPPED = 17,
        TRANSACTIONCONFIGSERVER__REMOVE_REF = 18,
        TRANSACTIONCONFIGSERVER_UNREGISTER_CLIENT = 19,
        TRANSACTIONCONFIGSERVER_GET_CONFIG_INFO = 20
    }
    #endregion
}
