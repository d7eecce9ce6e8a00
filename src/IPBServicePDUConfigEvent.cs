/*
 * Describes one configured service PDU by its network, database, package, interface and method
 * names plus instance ID, major version, direction and type codes. It converts between a
 * SymbolSelectionItem, whose integer ID packs six numeric fields into a 32-bit service ID, a
 * persistent record written and read field by field, and copies. Equality and hashing use the
 * packed service ID plus the five name strings, but not the method direction.
 */
using System;
using Vector.COMdbLib;
using Vector.CANalyzer.Serialization;

namespace Vector.CANalyzer.ConfiguredObjects
{
    internal class IPBServicePDUConfigEvent
    {
        /// <summary>
        /// Must be incremented when the data format changes,
        /// e.g. when attributes are added or removed.
        /// </summary>
        private const int PERSISTENCY_VERSION = 1;
        private const string PERSISTENCY_TAG = "ServicePDU";

        /// <summary>
        /// Direction held as a number; only its lowest bit enters the service ID.
        /// </summary>
        private readonly UInt32 mDir;
        private readonly String mNetworkName;
        private readonly String mDbName;
        private readonly String mPackageName;
        private readonly String mInterfaceName;
        private readonly String mMethodName;
        private readonly UInt32 mInstanceId;
        private readonly UInt32 mMajorVersion;
        private readonly VServiceMethodDirection mMethodDirection;         /**< refers to Enum Method service direction; can be either VSA_PROVIDED or VSA_REQUIRED */
        private readonly VServiceMethodType mMethodType;                   /**< refers to Enum Event type */
        private readonly VServiceFieldType mFieldType;                     /**< refers to Enum Field type */
        private readonly VServiceTechnology mTechnology;                   /**< refers to Enum Service techonolgy */

        internal UInt32 Dir
        {
            get { return this.mDir; }
        }
        internal String NetworkName
        {
            get { return this.mNetworkName; }
        }
        internal String DbName
        {
            get { return this.mDbName; }
        }
        internal String PackageName
        {
            get { return this.mPackageName; }
        }
        internal String InterfaceName
        {
            get { return this.mInterfaceName; }
        }
        internal String MethodName
        {
            get { return this.mMethodName; }
        }
        internal UInt32 InstanceId
        {
            get { return this.mInstanceId; }
        }
        internal UInt32 MajorVersion
        {
            get { return this.mMajorVersion; }
        }
        internal VServiceMethodDirection MethodDirection
        {
            get { return this.mMethodDirection; }
        }
        internal VServiceMethodType MethodType
        {
            get { return this.mMethodType; }
        }
        internal VServiceFieldType FieldType
        {
            get { return this.mFieldType; }
        }
        internal VServiceTechnology Technology
        {
            get { return this.mTechnology; }
        }

        /// <summary>
        /// Copies every field of other, which must not be null; the strings are shared, which is
        /// harmless because strings are immutable.
        /// </summary>
        public IPBServicePDUConfigEvent(IPBServicePDUConfigEvent other)
        {
            mDir = other.mDir;
            mNetworkName = other.mNetworkName;
            mDbName = other.mDbName;
            mPackageName = other.mPackageName;
            mInterfaceName = other.mInterfaceName;
            mMethodName = other.mMethodName;
            mInstanceId = other.mInstanceId;
            mMajorVersion = other.mMajorVersion;
            mMethodDirection = other.mMethodDirection;
            mMethodType = other.mMethodType;
            mFieldType = other.mFieldType;
            mTechnology = other.mTechnology;
        }

        /// <summary>
        /// Unpacks symbolData.ID from the lowest bit upward: bits 0 to 15 instance ID, 16 to 23
        /// major version, bit 24 direction, 25 to 26 method type, 27 to 28 field type, 29 to 31
        /// technology. Example: ID 0x01010005 gives instance 5, major version 1, direction 1 and
        /// zero for the three type codes. MethodDirection is not in the ID and keeps its default
        /// value.
        /// </summary>
        public IPBServicePDUConfigEvent(SymbolSelectionItem symbolData)
        {
            // decode Service ID
            UInt32 serviceID = (UInt32)symbolData.ID;
            int readBitOffset = 0;

            // read value for instance ID
            mInstanceId = GetNextBitField(serviceID, ref readBitOffset, 16);
            // read value for major version
            mMajorVersion = GetNextBitField(serviceID, ref readBitOffset, 8);
            // read value fot direction
            mDir = GetNextBitField(serviceID, ref readBitOffset, 1);
            // The read order and widths must match GetServiceID exactly, or FillSymbolicData would
            // write back a different ID.
            mMethodType = (VServiceMethodType)GetNextBitField(serviceID, ref readBitOffset, 2);
            mFieldType = (VServiceFieldType)GetNextBitField(serviceID, ref readBitOffset, 2);
            mTechnology = (VServiceTechnology)GetNextBitField(serviceID, ref readBitOffset, 3);

            // DB name
            mDbName = symbolData.DatabaseName;

            // get package and interface name
            int indexOffset = symbolData.MessageName.LastIndexOf(ConfiguredObjectBase.DEFAULT_QUAL);

            // The last occurrence of the separator splits the name, so a package path that itself
            // contains the separator stays whole; without any separator the whole message name is
            // the interface and the package stays null.
            if (indexOffset != -1)
            {
                mPackageName = symbolData.MessageName.Substring(0, indexOffset);
                mInterfaceName = symbolData.MessageName.Substring(indexOffset + ConfiguredObjectBase.DEFAULT_QUAL.Length);
            }
            else
            {
                mInterfaceName = symbolData.MessageName;
            }

            // get method name
            mMethodName = symbolData.SignalName;

            // get network name
            string[] networkName = symbolData.NetworkName.Split(new string[] { ConfiguredObjectBase.DEFAULT_QUAL }, StringSplitOptions.RemoveEmptyEntries);
            // Only the text before the first separator is kept, empty pieces being dropped; a
            // network name made only of separators leaves mNetworkName null.
            if (networkName.Length > 0)
            {
                this.mNetworkName = networkName[0];
            }
        }

        /// <summary>
        /// Inverse of the symbol-based constructor: packs the numeric fields back into the ID and
        /// rebuilds the message and network names. A null package becomes empty in the
        /// concatenation, so the message name then starts with the separator.
        /// </summary>
        public void FillSymbolicData(SymbolSelectionItem symbolData)
        {
            symbolData.ID = (int)GetServiceID();
            symbolData.DatabaseName = mDbName;
            symbolData.MessageName = mPackageName + ConfiguredObjectBase.DEFAULT_QUAL + mInterfaceName;
            symbolData.SignalName = mMethodName;
            // The separator and "0" are appended here; reading the name back keeps only the part
            // before the first separator.
            symbolData.NetworkName = mNetworkName + ConfiguredObjectBase.DEFAULT_QUAL + "0";
        }

        /// <summary>
        /// Reads the values in exactly the order AddToPersistentString writes them; the version
        /// read from the record does not change what is read.
        /// </summary>
        public IPBServicePDUConfigEvent(PersistentDataRead data)
        {
            // wrapping dynamic object data
            int version;
            data.BeginObject(PERSISTENCY_TAG, out version);
            data.GetPersValue(out mDir);
            data.GetPersValue(out mNetworkName);
            data.GetPersValue(out mDbName);
            data.GetPersValue(out mPackageName);
            data.GetPersValue(out mInterfaceName);
            data.GetPersValue(out mMethodName);
            data.GetPersValue(out mInstanceId);
            data.GetPersValue(out mMajorVersion);
            data.GetFlagsEnumPersValue<VServiceMethodDirection>(out mMethodDirection);
            data.GetFlagsEnumPersValue<VServiceMethodType>(out mMethodType);
            data.GetFlagsEnumPersValue<VServiceFieldType>(out mFieldType);
            data.GetFlagsEnumPersValue<VServiceTechnology>(out mTechnology);
            data.EndObject();
        }

        /// <summary>
        /// Changing the set or order of values here needs the same change in the reading
        /// constructor and a higher PERSISTENCY_VERSION.
        /// </summary>
        public void AddToPersistentString(PersistentDataWrite data)
        {
            data.BeginObject(PERSISTENCY_TAG, PERSISTENCY_VERSION);
            data.AddPersValue<UInt32>(mDir);
            data.AddPersValue<String>(mNetworkName);
            data.AddPersValue<String>(mDbName);
            data.AddPersValue<String>(mPackageName);
            data.AddPersValue<String>(mInterfaceName);
            data.AddPersValue<String>(mMethodName);
            data.AddPersValue<UInt32>(mInstanceId);
            data.AddPersValue<UInt32>(mMajorVersion);
            data.AddPersEnumValue<VServiceMethodDirection>(mMethodDirection);
            data.AddPersEnumValue<VServiceMethodType>(mMethodType);
            data.AddPersEnumValue<VServiceFieldType>(mFieldType);
            data.AddPersEnumValue<VServiceTechnology>(mTechnology);
            data.EndObject();
        }

        public override bool Equals(object other)
        {
            // Null and objects of any other type give false.
            if (!(other is IPBServicePDUConfigEvent))
            {
                return false;
            }
            // The service ID masks each value to its bit width, so instance IDs 0x10005 and 0x0005
            // compare equal; MethodDirection is not compared.
            IPBServicePDUConfigEvent otherConfigEvent = (IPBServicePDUConfigEvent)other;
            //just compare with methods from the same provided services otherwide we might get a mix for those messages sent by two or more applications
            return ((GetServiceID() == otherConfigEvent.GetServiceID()) && (mNetworkName == otherConfigEvent.mNetworkName) &&
                (mDbName == otherConfigEvent.mDbName) && (mPackageName == otherConfigEvent.mPackageName) &&
                (mInterfaceName == otherConfigEvent.mInterfaceName) && (mMethodName == otherConfigEvent.mMethodName));
        }

        public override int GetHashCode()
        {
            // Null strings hash as empty, so hashing never dereferences null; since Equals
            // compares exactly these values, equal objects get equal hashes.
            return GetServiceID().GetHashCode() ^ (mNetworkName ?? String.Empty).GetHashCode() ^ (mDbName ?? String.Empty).GetHashCode() ^ 
                    (mPackageName ?? String.Empty).GetHashCode() ^ (mInterfaceName ?? String.Empty).GetHashCode() ^ (mMethodName ?? String.Empty).GetHashCode();
        }

        //utility functions for filling service ID
        private UInt32 GetNextBitField(UInt32 valueToRead, ref int offset, int bitCount)
        {
            // Example: with offset 25 and bitCount 2 the value is shifted right by 25 and masked
            // with 3. bitCount must stay between 1 and 31, because a shift by 32 wraps to 0 in C#
            // and would give a zero mask.
            UInt32 value = (valueToRead >> offset) & ((1U << bitCount) - 1U);
            offset += bitCount;
            return value;
        }

        private void SetNextBitField(ref UInt32 target, UInt32 valueToSet, ref int offset, int bitCount)
        {
            // ORs the masked value in, so the target bits at offset must still be zero;
            // GetServiceID starts from 0 to ensure that.
            target |= (valueToSet & ((1U << bitCount) - 1U)) << offset;
            offset += bitCount;
        }

        /// <summary>
        /// Packs the fields in the same order and widths the symbol-based constructor unpacks them;
        /// values wider than their slot are cut, e.g. major version 0x101 is stored as 1.
        /// </summary>
        private UInt32 GetServiceID()
        {
            UInt32 serviceID = 0;
            int offset = 0;

            SetNextBitField(ref serviceID, mInstanceId, ref offset, 16);
            SetNextBitField(ref serviceID, mMajorVersion, ref offset, 8);
            SetNextBitField(ref serviceID, mDir, ref offset, 1);
            SetNextBitField(ref serviceID, (UInt32)mMethodType, ref offset, 2);
            SetNextBitField(ref serviceID, (UInt32)mFieldType, ref offset, 2);
            SetNextBitField(ref serviceID, (UInt32)mTechnology, ref offset, 3);

            return serviceID;
        }
    }
}
