using System;
using System.Collections.Generic;
using Vector.COMdb;
using Vector.COMdbLib;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Utility class to parse variable member qualifier string like "[1].Data[2]"
    /// </summary>
    internal class VMemberQualifier
    {
        // arrays larger 3 dimensions are not allowed in COMDB and PLC
        public const int kMaxArrayDim = 3;

        /// <summary>
        /// One dot-separated segment: an optional name and up to kMaxArrayDim indices.
        /// mArrayDimension counts how many entries of mArrayIndex are in use.
        /// </summary>
        internal class VPart
        {
            internal String mDesignator;
            internal Int32 mArrayDimension;
            internal IDataTypeDeclaration mResolvedDataTypeDecl;
            internal readonly Int32[] mArrayIndex = new Int32[kMaxArrayDim];

            public VPart()
            {
                mArrayDimension = 0;
                for (int i = 0; i < kMaxArrayDim; i++)
                {
                    mArrayIndex[i] = 0;
                }
            }
        }

        private readonly List<VPart> mMemberParts = new List<VPart>();
        public Int32 GetCount()
        {
            return mMemberParts.Count;
        }

        public VPart this[Int32 index]
        {
            get
            {
                return this.mMemberParts[index];
            }
        }

        /// <summary>
        /// Parts are added to the list before each one is checked, so after a false return the list
        /// may hold a partial result. Calling Parse twice on one instance adds to the earlier
        /// parts.
        /// </summary>
        public Boolean Parse(String memberQualifier, out VQualifierError retParseErrorInfo)
        {
            // Throws for a null input.
            memberQualifier = memberQualifier.Trim();
            retParseErrorInfo = VQualifierError.kQualifierOk;
            if (String.IsNullOrEmpty(memberQualifier))
            {
                return true;
            }

            // split member part recognizing the seperator character ('.')
            String[] memberParts = memberQualifier.Split('.');
            Int32 memberCount = memberParts.Length;
            if (memberCount > 0)
            {
                //iterate over declaration parts
                for (Int32 n = 0; n < memberCount; n++)
                {
                    String memberPart = memberParts[n];
                    VPart vpart = new VPart();
                    this.mMemberParts.Add(vpart);

                    Int32 startIndex = 0;

                    Int32 tokenStart, tokenEnd;

                    // The extra pass (i == kMaxArrayDim) only exists to detect a fourth bracket
                    // and report the error.
                    for (Int32 i = 0; i <= kMaxArrayDim; i++) // up to three dimensions (and slot for 'no format' details
                    {
                        // try to locate the start bracket
                        startIndex = memberPart.IndexOf('[', startIndex);

                        if (startIndex != -1)
                        {
                            //we've found an index definition
                            if (i >= kMaxArrayDim)
                            {
                                retParseErrorInfo = VQualifierError.kResolveError_Max3ArrayDimSupported;
                                return false;
                            }

                            tokenStart = startIndex;
                            tokenEnd = memberPart.IndexOf(']', startIndex);
                            if (tokenEnd != -1)
                            {
                                // get the index string (without brackets)
                                String indexDefinition = memberPart.Substring((tokenStart + 1), tokenEnd - tokenStart - 1).Trim();

                                if (i == 0)
                                {
                                    // set a (trimmed) design designator
                                    vpart.mDesignator = memberPart.Substring(0, tokenStart).Trim();
                                }

                                // get the array index
                                Int32 val = -1;
                                Boolean opOk = Int32.TryParse(indexDefinition, out val);
                                if (!opOk)
                                {
                                    //no valid Integer format
                                    retParseErrorInfo = VQualifierError.kParseError_InvalidIndex;
                                    return false;
                                }
                                else
                                {
                                    vpart.mArrayIndex[i] = val; // stor the known value
                                    vpart.mArrayDimension++; // this is the correct dimension
                                }

                                // next token (if any) will start after the closing bracket (']')
                                startIndex = tokenEnd + 1;
                            }

                            else
                            {
                                //string is not correctly encoded -> no second bracket
                                retParseErrorInfo = VQualifierError.kParseError_CloseBracketMissing;
                                return false;
                            }
                        }
                        else
                        {
                            //no index definition provided
                            if (i == 0)
                            {
                                vpart.mDesignator = memberPart.Trim();
                                break;      //after first iteration we break the loop
                            }
                            else
                            {
                                break;
                            }
                        }
                    }


                }
            }

            //check for correct parsing
            for (Int32 i = 0; i < this.mMemberParts.Count; i++)
            {
                if (String.IsNullOrEmpty(this.mMemberParts[i].mDesignator))
                {
                    // An empty name is allowed only for a leading index-only part such as "[1]".
                    // Empty middle parts, as in "a..b", are rejected.
                    if (i != 0 || this.mMemberParts[i].mArrayDimension <= 0)
                    {
                        //no name for the part
                        retParseErrorInfo = VQualifierError.kParseError_PartEmpty;
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
