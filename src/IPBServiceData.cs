/*
 * Looks up service elements in an Ethernet network database and maps their data type declarations
 * to .NET value types. FindDbServiceInterface finds an interface together with the node and
 * application endpoint that provide it. That interface is passed to FindDbServiceMethod,
 * FindDbServiceEvent or FindDbServiceField, and the method or field found goes with a member
 * qualifier string to a FindDbDataTypeDecl overload, which walks the qualifier through complex
 * data type members. GetValueType then picks the value type for the declaration reached, and each
 * finder returns false with its out parameters null when nothing matches.
 */
using System;
using Vector.CANalyzer.Plugin;
using Vector.ValueObjects;
using Vector.COMdb;
using Vector.COMdbLib;


namespace Vector.CANalyzer.ConfiguredObjects
{
    internal static partial class IPBServiceData
    {
        /// <summary>
        /// Returns the first match in the walk order nodes, then application endpoints, then
        /// provided service instances, so if several nodes provide the same interface, the one
        /// listed earliest in dbNetwork.Nodes wins. A match needs equal interface name, package
        /// path and API major version, and an equal instance ID only when considerInstanceId is
        /// true.
        /// </summary>
        public static bool FindDbServiceInterface(IEthernetCluster dbNetwork, UInt32 instanceId, bool considerInstanceId,
                                String packageName, String interfaceName, UInt32 majorVersion, 
                                out IEthernetServiceInterface retServiceInterface, out IEthernetNode retNode,
                                out IApplicationEndPoint retApplicationEndpoint)
        {
            // Out parameters are cleared before any early return so callers see null on every
            // false result.
            retServiceInterface = null;
            retNode = null;
            retApplicationEndpoint = null;
            if (dbNetwork == null)
            {
                return false;
            }

            //Service will be search in all Nodes for specific network, in all Application EndPoints and in all ProvidedServiceInstances
            foreach (INode node in dbNetwork.Nodes)
            {
                // Nodes that are not Ethernet nodes are skipped, since only Ethernet nodes are
                // searched for application endpoints.
                IEthernetNode ethernetNode = node as IEthernetNode;
                if (ethernetNode != null)
                {
                    foreach (IApplicationEndPoint applicationEndPoint in ethernetNode.ApplicationEndPoints)
                    {
                        foreach (IEthernetProvidedServiceInstance providedServiceInstance in applicationEndPoint.ProvidedServiceInstances)
                        {
                            // With considerInstanceId false any instance ID passes, e.g.
                            // instanceId 7 still matches an instance whose InstanceID is 3.
                            if ((!considerInstanceId) || (instanceId == providedServiceInstance.InstanceID))
                            {
                                IEthernetServiceInterface serviceInterface = providedServiceInstance.ServiceInterface;
                                if ((serviceInterface != null) &&
                                    (interfaceName == serviceInterface.Name))
                                {
                                    IEthernetPackage ethernetPackage = serviceInterface.EthernetPackage;
                                    // An interface with no package matches only a null or empty
                                    // packageName; an interface in a package matches only when
                                    // packageName equals its FullPath exactly, case included.
                                    if (((ethernetPackage == null) && (String.IsNullOrEmpty(packageName))) ||
                                        ((ethernetPackage != null) && (packageName == ethernetPackage.FullPath)))
                                    {
                                        // A name and package match with a different major version,
                                        // e.g. 2 against 1, keeps the search going, so a later
                                        // provided instance of version 1 can still be found.
                                        if (majorVersion == serviceInterface.ApiMajorVersion)
                                        {
                                            retServiceInterface = serviceInterface;
                                            retNode = ethernetNode;
                                            retApplicationEndpoint = applicationEndPoint;
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Linear search for the first method whose name equals methodName exactly; null entries
        /// are skipped, and a null interface gives false with retMethod null.
        /// </summary>
        public static bool FindDbServiceMethod(IEthernetServiceInterface serviceInterface, String methodName, out IEthernetMethod retMethod)
        {
            retMethod = null;
            if (serviceInterface == null)
            {
                return false;
            }

            foreach (IEthernetMethod method in serviceInterface.Methods)
            {
                if ((method != null) && (methodName == method.Name))
                {
                    retMethod = method;
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Same search as FindDbServiceMethod over the interface's events; the methodName argument
        /// is compared with event names.
        /// </summary>
        public static bool FindDbServiceEvent(IEthernetServiceInterface serviceInterface, string methodName, out IEthernetEvent retEvent)
        {
            retEvent = null;
            if (serviceInterface == null)
            {
                return false;
            }

            foreach (IEthernetEvent @event in serviceInterface.Events)
            {
                if ((@event != null) && (methodName == @event.Name))
                {
                    retEvent = @event;
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Same search over the interface's fields; the first exact name match wins.
        /// </summary>
        public static bool FindDbServiceField(IEthernetServiceInterface serviceInterface, String fieldName, out IEthernetField retField)
        {
            retField = null;
            if (serviceInterface == null)
            {
                return false;
            }

            foreach (IEthernetField field in serviceInterface.Fields)
            {
                if ((field != null) && (fieldName == field.Name))
                {
                    retField = field;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves a dotted qualifier against the method's input parameters: the first part
        /// selects a parameter by name and each further part selects a member of the complex data
        /// type the previous declaration resolves to. Array indices parsed into the parts are not
        /// checked by this overload.
        /// </summary>
        public static bool FindDbDataTypeDecl(IEthernetMethod methodInterface, string parameterQualifier, out IDataTypeDeclaration retDataTypeDecl)
        {
            retDataTypeDecl = null;

            if (methodInterface == null)
            {
                return false;
            }

            VQualifierError err;
            VMemberQualifier memberQualifier = new VMemberQualifier();

            // A qualifier that fails to parse ends in false with retDataTypeDecl null.
            if (memberQualifier.Parse(parameterQualifier, out err))
            {
                // search in input parameters
                IEthernetServiceParameterSet parameters = methodInterface.InputParameters;
                foreach (IEthernetServiceParameter param in parameters)
                {
                    // The first input parameter whose name matches decides the result; if its
                    // member chain fails, no later parameter of the same name is tried.
                    if (memberQualifier[0].mDesignator != param.Name)
                    {
                        continue;
                    }

                    //OK, we found a parameter with the 'right name'
                    IDataTypeDeclaration memberDataTypeDecl = param;

                    // Example: "Pos.X" has two parts, so the loop runs once with i = 1, resolving
                    // the type of Pos and looking up X among its members; for a single part "Pos"
                    // the loop is skipped and the parameter itself is returned.
                    for (Int32 i = 1; i < memberQualifier.GetCount(); i++)
                    {
                        IDataType dataType = IPBServiceData.ResolveDataTypeDef(memberDataTypeDecl);
                        IComplexDataType complexDataType = dataType as IComplexDataType;
                        // Only a complex type has members, so a further part after a simple or
                        // enum type ends the search with false.
                        if (complexDataType != null)
                        {
                            // Reset so that a member name matching nothing leaves null and the
                            // check below fails.
                            memberDataTypeDecl = null;

                            //try to resolve the member
                            foreach (IComplexDataTypeMember member in complexDataType.Members)
                            {
                                if (memberQualifier[i].mDesignator == member.Name)
                                {
                                    memberDataTypeDecl = member;
                                    break;
                                }
                            }

                            if (memberDataTypeDecl != null)
                            {
                                //just continue with next qualifier part
                                continue;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    //if we are here, then we've seen the complete qualifier
                    retDataTypeDecl = memberDataTypeDecl;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves a qualifier against a field's data type and also checks array indices: each
        /// part names a member of the complex type reached so far, its index count must equal the
        /// member's dimension count, and each index must lie below that dimension's maximum size.
        /// indexOutofRange is set only when an index check fails, so callers can tell a bad index
        /// from an unknown name.
        /// </summary>
        public static bool FindDbDataTypeDecl(IEthernetField field, String parameterQualifier, out IDataTypeDeclaration retDataTypeDecl, out bool indexOutofRange)
        {
            retDataTypeDecl = null;
            indexOutofRange = false;
            if (field == null)
            {
                return false;
            }
            else if (!String.IsNullOrEmpty(parameterQualifier))
            {
                VQualifierError err;
                VMemberQualifier memberQualifier = new VMemberQualifier();

                // If parsing fails the method falls through to the final return false with
                // indexOutofRange left false.
                if (memberQualifier.Parse(parameterQualifier, out err))
                {
                    // The walk starts at the field itself, so the first named part must be a
                    // member of the field's own type, not the field's name.
                    IDataTypeDeclaration memberDataTypeDecl = field;

                    for (Int32 i = 0; i < memberQualifier.GetCount(); i++)
                    {
                        VMemberQualifier.VPart vpart = memberQualifier[i];

                        // A leading part with only an index, as in "[1].Data[2]", refers to the
                        // field itself and is stepped over; its index is not compared with any
                        // dimension here.
                        if (i == 0 && String.IsNullOrEmpty(vpart.mDesignator) && vpart.mArrayDimension > 0)// only array dimention is provided
                        {
                            //just continue with next qualifier part
                            continue;
                        }

                        IDataType dataType = IPBServiceData.ResolveDataTypeDef(memberDataTypeDecl);
                        IComplexDataType complexDataType = dataType as IComplexDataType;
                        if (complexDataType != null)
                        {
                            memberDataTypeDecl = null;

                            //try to resolve the member
                            IComplexDataTypeMember member = complexDataType.Members.GetComplexDataTypeMemberByName(vpart.mDesignator);
                            // An unknown member name fails without setting indexOutofRange.
                            if (member == null)
                            {
                                return false;
                            }

                            // if the part has an array index, the member must be an array
                            IArrayDimensionSet memberArrayDimension = member.ArrayDimensions.GetArrayDimensionsSortedByDimension(true); //0=lowest, ...
                            // Member dimensions come sorted from lowest upward, so index n of the
                            // part is compared with the n-th dimension in that order; neither side
                            // may have more than kMaxArrayDim dimensions.
                            if (memberArrayDimension == null || vpart.mArrayDimension > VMemberQualifier.kMaxArrayDim || memberArrayDimension.Count > VMemberQualifier.kMaxArrayDim)
                            {
                                return false;
                            }

                            // if the number of member dimensions does not equal the number of part dimensions,
                            // we don't have a match.
                            if (vpart.mArrayDimension != memberArrayDimension.Count)
                            {
                                // Example: "Data[2]" against a two-dimensional member fails here,
                                // and so does plain "Data" against any array member, since 1
                                // differs from 2 and 0 differs from its dimension count.
                                return false;
                            }

                            // test the array indices for range
                            for (int n = 0; n < memberQualifier[i].mArrayDimension; n++)
                            {
                                UInt32 maxsize = 0;
                                IOptionalPropertyResult result = memberArrayDimension[((UInt32)n)].GetMaximumSize(ref maxsize);
                                // Negative indices always fail; the upper bound applies only when
                                // the dimension reports a maximum size. With maxsize 4, index 3
                                // passes and index 4 sets indexOutofRange.
                                if (vpart.mArrayIndex[n] < 0 || (result.PropertyOK && (UInt32)vpart.mArrayIndex[n] >= maxsize))
                                {
                                    indexOutofRange = true;
                                    return false;
                                }
                            }

                            // remember the RESOLVED member cause we need it for calculations
                            // for arrays (offset calculation) as art of the network database.
                            memberDataTypeDecl = member;
                        }
                        else
                        {
                            // A further part after a simple or enum type cannot name a member and
                            // fails.
                            return false;
                        }

                    }
                    //if we are here, then we've seen the complete qualifier
                    retDataTypeDecl = memberDataTypeDecl;
                    return true;
                }
            }
            else
            {
                // A null or empty qualifier means the field itself.
                retDataTypeDecl = field;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null for a null declaration; otherwise passes the declaration's DataType on to
        /// the ResolveDataTypeDef overload that takes a data type, whose result the lookups above
        /// use for their member and type checks.
        /// </summary>
        public static IDataType ResolveDataTypeDef(IDataTypeDeclaration dataTypeDecl)
        {
            if (dataTypeDecl == null)
            {
                return null;
            }

            // resolve any typedefs that could exist...
            return ResolveDataTypeDef(dataTypeDecl.DataType);
        }

        /// <summary>
        /// Determine the primitive which reprents the value of a data type declaration.
        /// </summary>
        /// <param name="parameterDataTypeDecl"> the data type delcaration </param>
        /// <returns> a anonymous type (e.g. typeof(double)) </returns>
        public static Type GetValueType(IDataTypeDeclaration parameterDataTypeDecl)
        {
            // Both a null declaration and one whose type does not resolve fall back to Double
            // below.
            IDataType paramDataType = (parameterDataTypeDecl != null) ? ResolveDataTypeDef(parameterDataTypeDecl) : null;

            if (paramDataType == null)
            {
                // If no parameter qualifier is given, we assume double values.
                return typeof(Double);
            }

            ICommonDataType commonDataType = paramDataType as ICommonDataType;
            if (commonDataType != null)
            {
                // this is a basic data type.
                Type anonymousType = null;
                Boolean isInteger = false;
                // SignedLong and the smaller integer kinds map to Int32, UnsignedLong and
                // SignedInteger64 to Int64, Float and Double to Double, both string kinds to
                // String and both array kinds to Byte[]. Any other base type leaves anonymousType
                // null and yields Object.
                switch (commonDataType.BaseDataType)
                {
                    case CommonBaseDataType.Boolean:
                    case CommonBaseDataType.SignedChar:
                    case CommonBaseDataType.UnsignedChar:
                    case CommonBaseDataType.SignedShort:
                    case CommonBaseDataType.UnsignedShort:
                    case CommonBaseDataType.SignedLong:
                        anonymousType = typeof(Int32);
                        isInteger = true;
                        break;
                    case CommonBaseDataType.UnsignedLong:
                    case CommonBaseDataType.SignedInteger64:
                        anonymousType = typeof(Int64);
                        isInteger = true;
                        break;
                    case CommonBaseDataType.Float:
                    case CommonBaseDataType.Double:
                        anonymousType = typeof(Double);
                        break;
                    case CommonBaseDataType.String:
                    case CommonBaseDataType.WideString:
                        anonymousType = typeof(String);
                        break;
                    case CommonBaseDataType.BitArray:
                    case CommonBaseDataType.ByteArray:
                        anonymousType = typeof(Byte[]);
                        break;
                }

                // Integers that have a linear encoding are converted to Double.
                if (isInteger && parameterDataTypeDecl.SignalEncodingAccess != null && parameterDataTypeDecl.SignalEncodingAccess.HasLinearEncodings)
                {
                    return typeof(Double);
                }

                return anonymousType ?? typeof(System.Object);
            }
            else
            {
                IEnumDataType enumDataType = paramDataType as IEnumDataType;
                if (enumDataType != null)
                {
                    // Example: an enum with InternalBitLength 40 maps to Int64, one with 32 or
                    // fewer bits to Int32.
                    if (enumDataType.InternalBitLength > 32)
                    {
                        return typeof(Int64);
                    }
                    else
                    {
                        return typeof(Int32);
                    }
                }
            }

            // we don't know what this is.
            return typeof(System.Object);
        }
    }
}
