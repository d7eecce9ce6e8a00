/*
 * Reads and writes a flat text format in which every value is a token followed by '|'.
 * PersistentDataWrite appends tokens to a StringBuilder and frames each object with a begin token
 * (class name plus CLASS_BEGIN_TAG), a version token, and an end token (CLASS_END_TAG plus class
 * name). PersistentDataRead splits such a string and returns tokens in the same order through a
 * cursor, so reads must mirror the writes call for call. Its BeginObject checks the frame, and
 * EndObject skips whatever fields the reader left unread.
 */
namespace Vector.CANalyzer.ConfiguredObjects
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Vector.CANalyzer.BasicTypes;
    using System.Runtime.Serialization; 

    internal class PersistentData 
    {
        protected static readonly string CLASS_BEGIN_TAG = "_BEGIN_OF_OBJECT";
        protected static readonly string CLASS_END_TAG = "END_OF_OBJECT_";

        public static readonly char SEPARATOR = '|';
    }

    internal class PersistentDataRead : PersistentData
    {
        private readonly string[] mTokens;
        private int mParsedTokens;
        private string mCurrentClassName;

        private string GetPersValue()
        {
            if (mParsedTokens >= mTokens.Length)
            {
                throw new SerializationException("Invalid persistent data: too few tokens");
            }

            // Post-increment moves the cursor past the token just returned; running out raises
            // SerializationException rather than an index error.
            return mTokens[mParsedTokens++];
        }

        public void GetPersValue(out string t)
        {
            t = GetPersValue();
        }

        public void GetPersValue(out int t)
        {
            if (!int.TryParse(GetPersValue(), out t))
            {
                throw new SerializationException("Invalid persistent data: format error");
            }
        }

        public void GetPersValue(out uint t)
        {
            if (!uint.TryParse(GetPersValue(), out t))
            {
                throw new SerializationException("Invalid persistent data: format error");
            }
        }

        public void GetPersValue(out ushort t)
        {
            if (!ushort.TryParse(GetPersValue(), out t))
            {
                throw new SerializationException("Invalid persistent data: format error");
            }
        }

        public void GetPersValue(out bool t)
        {
            if (!bool.TryParse(GetPersValue(), out t))
            {
                throw new SerializationException("Invalid persistent data: format error");
            }
        }

        public void GetFlagsEnumPersValue<T>(out T t) where T : struct
        {
            int e;
            GetPersValue(out e);

            t = (T)Enum.ToObject(typeof(T), e);
        }

        /// <summary>
        /// Accepts only values defined in T; anything else yields new T(), the zero value, instead
        /// of throwing, so flag combinations need GetFlagsEnumPersValue.
        /// </summary>
        public void GetPersValue<T>(out T t) where T : struct
        {
            int e;
            GetPersValue(out e);

            if (Enum.IsDefined(typeof(T), e) && Enum.TryParse(e.ToString(CultureInfo.InvariantCulture), out t))
            {
                return;
            }

            t = new T();
        }

        /// <summary>
        /// Expects the begin tag and then the version token, the order the writer's BeginObject
        /// emits them; the class name is kept so EndObject knows which end tag to look for.
        /// </summary>
        public void BeginObject(string className, out int version)
        {
            var beginTag = className + CLASS_BEGIN_TAG;
            var curString = GetPersValue();
            if (beginTag != curString)
            {
                throw new SerializationException("Invalid persistent data: unexpected type");
            }
            GetPersValue(out version);
            mCurrentClassName = className;
        }

        /// <summary>
        /// Discards tokens up to and including the end tag of the class named in the latest
        /// BeginObject, so fields this reader did not consume are skipped; if the tag never
        /// appears, all remaining tokens are consumed without an error.
        /// </summary>
        public void EndObject()
        {
            var endTag = CLASS_END_TAG + mCurrentClassName;
            string tag;
            do
            {
                if (mParsedTokens >= mTokens.Length)
                {
                    break;
                }
                tag = mTokens[mParsedTokens++];
            } while (tag != endTag);

            mCurrentClassName = string.Empty;
        }

        public PersistentDataRead(string persistentString)
        {
            // The writer ends every token with the separator, so the split also yields one
            // trailing empty token.
            mTokens = persistentString.Split(SEPARATOR);
            mParsedTokens = 0;
            mCurrentClassName = string.Empty;
        }

        /// <summary>
        /// Reads the class name from the first token without a full parse; because the index must
        /// be above 0, a token with no tag or with nothing before it gives an empty string.
        /// </summary>
        public static string ExtractClassnameOnly(string persistentString)
        {
            var tokens = persistentString.Split(SEPARATOR);
            var first = tokens.FirstOrDefault();
            if (first != null)
            {
                // find and cut the CLASS_BEGIN_TAG
                int index;
                if ((index = first.IndexOf(CLASS_BEGIN_TAG)) > 0)
                {
                    return first.Substring(0, index);
                }
            }
            return string.Empty;
        }
    }

    internal class PersistentDataWrite : PersistentData
    {
        private readonly StringBuilder mBuilder;
        private string mCurrentClassName;

        public void BeginObject(string className, int version)
        {
            AddPersValue(className + CLASS_BEGIN_TAG);
            AddPersValue(version);
            mCurrentClassName = className;
        }

        public void EndObject()
        {
            AddPersValue(CLASS_END_TAG + mCurrentClassName);
            mCurrentClassName = string.Empty;
        }

        /// <summary>
        /// Uses StringBuilder's object formatting, so bools become "True" or "False", which
        /// bool.TryParse accepts when read back.
        /// </summary>
        public void AddPersValue<T>(T t)
        {
            mBuilder.Append(t);
            mBuilder.Append(SEPARATOR);
        }

        /// <summary>
        /// Writes the enum's integer value, the form GetPersValue&lt;T&gt; and
        /// GetFlagsEnumPersValue read back.
        /// </summary>
        public void AddPersEnumValue<T>(T t)
        {
            mBuilder.Append(Convert.ToInt32(t as Enum));
            mBuilder.Append(SEPARATOR);
        }

        public string GetPersistentString()
        {
            return mBuilder.ToString();
        }

        public PersistentDataWrite()
        {
            mBuilder = new StringBuilder();
            mCurrentClassName = string.Empty;
        }
    }
}
