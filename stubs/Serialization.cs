// Stand-in for the host's serialization support: the attribute that marks a persisted class with
// its version, and the version that stored settings carry.
using System;

namespace Vector.CANalyzer.Serialization
{
    /// <summary>Marks a serializable class with the version of its stored form.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public sealed class VersionableAttribute : Attribute
    {
        public VersionableAttribute(uint major, uint minor, uint build)
        {
        }
    }

    /// <summary>A version of a stored form, compared by major, minor, build.</summary>
    [Serializable]
    public class SerializationVersion : IComparable<SerializationVersion>
    {
        private readonly int mMajor;
        private readonly int mMinor;
        private readonly int mBuild;

        public SerializationVersion(int major, int minor, int build)
        {
            mMajor = major;
            mMinor = minor;
            mBuild = build;
        }

        public int CompareTo(SerializationVersion other)
        {
            if (other == null)
            {
                return 1;
            }
            int result = mMajor.CompareTo(other.mMajor);
            if (result == 0)
            {
                result = mMinor.CompareTo(other.mMinor);
            }
            return result != 0 ? result : mBuild.CompareTo(other.mBuild);
        }

        public static bool operator >=(SerializationVersion left, SerializationVersion right)
        {
            return left.CompareTo(right) >= 0;
        }

        public static bool operator <=(SerializationVersion left, SerializationVersion right)
        {
            return left.CompareTo(right) <= 0;
        }

        public override bool Equals(object obj)
        {
            return CompareTo(obj as SerializationVersion) == 0;
        }

        public override int GetHashCode()
        {
            return (mMajor << 20) ^ (mMinor << 10) ^ mBuild;
        }
    }
}

namespace Vector.CANalyzer.BasicTypes
{
}

namespace Vector.CANalyzer.Plugin
{
}

namespace Vector.ValueObjects
{
}
