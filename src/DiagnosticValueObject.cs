/*
 * Adapts a configured diagnostic object to the value-object interface. Type, unit, initial value
 * and value table are each fetched from that object's symbol access on every read, with neutral
 * results when no symbol access exists: an Int32 type, an empty unit, no initial value and a null
 * table. ValueType uses the service, primitive and parameter of the configured object, tries other
 * primitives when the first lookup finds nothing, and maps the result through ConvertType. Ranges,
 * data-type limits, heuristics and the underlying object throw NotSupportedException, while the
 * comment and cycle time return fixed values.
 */
using System;
using System.Collections.Generic;
using Vector.CANalyzer.ConfiguredObjects.ValueObjects;
using Vector.Diagnostics;

namespace Vector.CANalyzer.ConfiguredObjects
{
    internal class DiagnosticValueObject : IValueObject, IDisposable
    {
        /// <summary>
        /// Supplies the service, primitive, parameter, DTC and type flags that key every lookup,
        /// and the symbol data returned by GetSymbolicData.
        /// </summary>
        protected ConfiguredDiagnosticValueObject mConfiguredObject;
        
        public DiagnosticValueObject(ConfiguredDiagnosticValueObject diagObj)
        {
            mConfiguredObject = diagObj;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        ~DiagnosticValueObject()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        #region Getter only properties
        public Type ValueType
        {
            get
            {
                Vector.Diagnostics.SymbolAccess sAccess = mConfiguredObject.GetSymbolAccess();
                if (sAccess == null)
                    return typeof(Int32);
                // DTC data skips the primitive logic and takes its type from the DTC's environment
                // data parameter.
                if (mConfiguredObject.Type == DiagnosticObjectType.DTCData)
                    return ConvertType(sAccess.GetEnvDataParameterPhysType(mConfiguredObject.Dtc, -1, mConfiguredObject.Parameter));
                
                String primitive = mConfiguredObject.ComputePrimitiveInfo();
                // A parameter with no computed primitive and an Unknown primitive type falls back
                // to the service's first primitive, if there is one. Otherwise the lookup below
                // runs with the primitive as computed.
                if (mConfiguredObject.Type == DiagnosticObjectType.Parameter && String.IsNullOrEmpty(primitive)
                    && mConfiguredObject.PrimitiveType == SymbolItemPrimitiveType.Unknown)
                {
                    var all = sAccess.GetPrimitives(mConfiguredObject.Service);
                    if (all != null && all.Length > 0)
                        primitive = all[0];
                }
                
                Vector.Diagnostics.SymbolAccess.VParameterType parameterType = 
                    sAccess.GetParameterPhysType(mConfiguredObject.Service, primitive, mConfiguredObject.Parameter);
                
                // A zero type for a positive response means the lookup found nothing, so the first
                // positive response primitive holding this parameter is tried instead.
                if (parameterType == 0 && mConfiguredObject.IsPositiveResponse)
                {
                    var responsePrms = sAccess.GetPrimitivesForParameter(mConfiguredObject.Service,
                        (int)SymbolItemPrimitiveType.PositiveResponse, mConfiguredObject.Parameter);
                    
                    if (responsePrms != null && responsePrms.Length > 0)
                        parameterType = sAccess.GetParameterPhysType(mConfiguredObject.Service, responsePrms[0], mConfiguredObject.Parameter);
                }
                
                // The resolved parameter type, including any fallback result, is mapped to a .NET
                // type here, and unlisted types become Int32.
                return ConvertType(parameterType);
            }
        }

        public String Unit
        {
            get
            {
                Vector.Diagnostics.SymbolAccess sAccess = mConfiguredObject.GetSymbolAccess();
                if (sAccess == null)
                    return String.Empty;

                // Unit uses the computed primitive directly and does not apply the fallbacks that
                // ValueType uses.
                return sAccess.GetParameterUnit(mConfiguredObject.Service,
                    mConfiguredObject.ComputePrimitiveInfo(), mConfiguredObject.Parameter);
            }
        }
        #endregion

        #region Properties with getter
        /// <summary>
        /// Returns true only when symbol access exists and returns a non-null value. On every false
        /// result, initialValue is null.
        /// </summary>
        public bool GetInitialValue(out object initialValue)
        {
            Vector.Diagnostics.SymbolAccess sAccess = mConfiguredObject.GetSymbolAccess();
            initialValue = null;
            if (sAccess == null)
                return false;
            initialValue = sAccess.GetParameterValue(mConfiguredObject.Service,
                mConfiguredObject.ComputePrimitiveInfo(), mConfiguredObject.Parameter);
            return initialValue != null;
        }

        /// <summary>
        /// Succeeds only when the raw value is a string that double.TryParse accepts under the
        /// current culture; for example, "12.5" gives 12.5, while "abc" or a boxed number gives
        /// false. The value is -1.0 if the method returns before parsing and 0 after a failed
        /// parse.
        /// </summary>
        public bool GetInitialValue(out double initialValue)
        {
            initialValue = -1.0;
            object valuevalue;
            if (GetInitialValue(out valuevalue) == false || valuevalue is String == false)
                return false;
            String valueString = valuevalue as String;
            return double.TryParse(valueString, out initialValue);
        }

        public IValueTable ValueTable
        {
            get 
            {
                Vector.Diagnostics.SymbolAccess sAccess = mConfiguredObject.GetSymbolAccess();
                if (sAccess == null)
                    return null;

                // Objects flagged IsDtcOrData never have a value table.
                if (mConfiguredObject.IsDtcOrData)
                    return null;

                // The request flag passed here is true only when the primitive type is Request.
                var valueTableImpl = sAccess.EnumerationValues(mConfiguredObject.Service, 
                    mConfiguredObject.PrimitiveType == SymbolItemPrimitiveType.Request,
                    mConfiguredObject.ComputePrimitiveInfo(), mConfiguredObject.Parameter);

                // An empty enumeration returns null rather than an empty table, matching the other
                // no-table cases.
                if (valueTableImpl == null || valueTableImpl.Count == 0)
                    return null;

                List<ValueTableEntry> valueTableEntries = new List<ValueTableEntry>();
                foreach (var rawEntry in valueTableImpl)
                {
                    // Each raw key is passed as both the first and second constructor arguments,
                    // with the raw value as the third.
                    valueTableEntries.Add(new ValueTableEntry(rawEntry.Key, rawEntry.Key, rawEntry.Value));
                }
                return new ValueTable(valueTableEntries);
            }
        }
        
        /// <summary>
        /// Not Supported in Diag
        /// </summary>
        public double RangeMin
        {
            get { throw new NotSupportedException(); }
        }
        /// <summary>
        /// Not Supported in Diag
        /// </summary>
        public double RangeMax
        {
            get { throw new NotSupportedException(); }
        }
        /// <summary>
        /// Not Supported in Diag
        /// </summary>
        public MinMaxType RangeMinType
        {
            get { throw new NotSupportedException(); }
        }
        /// <summary>
        /// Not Supported in Diag
        /// </summary>
        public MinMaxType RangeMaxType
        {
            get { throw new NotSupportedException(); }
        }
        /// <summary>
        /// Not Supported in Diag
        /// </summary>
        public double DataTypeMin
        {
            get { throw new NotSupportedException(); }
        }
        /// <summary>
        /// Not Supported in Diag
        /// </summary>
        public double DataTypeMax
        {
            get { throw new NotSupportedException(); }
        }
        /// <summary>
        /// Not Supported in Diag
        /// </summary>
        public String DisplayedMin
        {
            get { throw new NotSupportedException(); }
        }
        /// <summary>
        /// Not Supported in Diag
        /// </summary>
        public String DisplayedMax
        {
            get { throw new NotSupportedException(); }
        }
        public ValueObjectType ObjectType
        {
            get { return ValueObjectType.DiagnosticParameter; }
        }

        /// <summary>
        /// Not Supported in Diag
        /// </summary>
        public object GetUnderlyingObject()
        {
            throw new NotSupportedException();
        }

        public SymbolSelectionItem GetSymbolicData()
        {
            return mConfiguredObject.GetSymbolicData();
        }

        /// <summary>
        /// Not Supported in Diag
        /// </summary>
        public String Comment
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// Not Supported in Diag
        /// </summary>
        public bool GetCycleTime(out double cycleTime)
        {
            // Always returns false, so callers must not use cycleTime.
            cycleTime = 99999.9;
            return false;
        }

        /// <summary>
        /// Not Supported in Diag
        /// </summary>
        public double HeuristicalFactor
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Not Supported in Diag
        /// </summary>
        public double HeuristicalOffset
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Only parameters of a Request primitive are writable. Response parameters and every
        /// non-parameter type are read-only.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return ((mConfiguredObject.Type != DiagnosticObjectType.Parameter)
                        || (mConfiguredObject.PrimitiveType != SymbolItemPrimitiveType.Request));
            }
        }
        #endregion

        /// <summary>
        /// Maps the symbol access parameter type to a .NET type. For example, BINARY becomes
        /// byte[], REAL_FIELD becomes double[], and any type not listed becomes Int32.
        /// </summary>
        public static Type ConvertType(SymbolAccess.VParameterType paramType)
        {
            switch (paramType)
            {
                //these two are intentionatlly switched !!! 
                case SymbolAccess.VParameterType.INTEGER:
                    return typeof(double);
                case SymbolAccess.VParameterType.REAL:
                    return typeof(Int64);
                case SymbolAccess.VParameterType.STRING:
                    return typeof(String);
                case SymbolAccess.VParameterType.REAL_FIELD:
                    return typeof(double[]);
                case SymbolAccess.VParameterType.BIT_FIELD:
                    return typeof(Int64[]);
                case SymbolAccess.VParameterType.PARAMETER_TYPE_INT64:
                    return typeof(Int64);
                case SymbolAccess.VParameterType.BINARY:
                    return typeof(byte[]);
                default:
                    return typeof(Int32);
            }
        }
    }
}
