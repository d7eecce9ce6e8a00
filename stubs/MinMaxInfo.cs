// Stand-in for the host's range information of value objects (MinMaxInfo): the range of a system
// variable or member, an environment variable, a signal or a SOME/IP data type declaration, worked
// out from the object. Without a range the answers are double.MinValue/MaxValue, Arbitrary and "".
using System;
using System.Globalization;
using System.Linq;
using Vector.CANoe.SystemVariables;
using Vector.COMdbLib;

namespace Vector.CANalyzer.ValueObjects
{
    public enum RangeMinMaxType
    {
        Defined,
        Calculated,
        Arbitrary,
    }

    public static class MinMaxInfo
    {
        private struct Range
        {
            public double Min;
            public double Max;
            public RangeMinMaxType MinType;
            public RangeMinMaxType MaxType;
        }

        private static readonly Range sNone = new Range { Min = double.MinValue, Max = double.MaxValue, MinType = RangeMinMaxType.Arbitrary, MaxType = RangeMinMaxType.Arbitrary };

        private static Range Defined(double? min, double? max)
        {
            return new Range
            {
                Min = min ?? double.MinValue,
                Max = max ?? double.MaxValue,
                MinType = min.HasValue ? RangeMinMaxType.Defined : RangeMinMaxType.Arbitrary,
                MaxType = max.HasValue ? RangeMinMaxType.Defined : RangeMinMaxType.Arbitrary,
            };
        }

        private static Range Calculated(double rawMin, double rawMax, double factor, double offset)
        {
            double a = rawMin * factor + offset;
            double b = rawMax * factor + offset;
            return new Range { Min = Math.Min(a, b), Max = Math.Max(a, b), MinType = RangeMinMaxType.Calculated, MaxType = RangeMinMaxType.Calculated };
        }

        private static Range RangeOf(object dbObject)
        {
            IElement element = dbObject as IElement;
            if (element != null)
            {
                return Defined(element.Minimum, element.Maximum);
            }
            IEnvVar envVar = dbObject as IEnvVar;
            if (envVar != null)
            {
                return envVar.Minimum < envVar.Maximum ? Defined(envVar.Minimum, envVar.Maximum) : sNone;
            }
            ISignal signal = dbObject as ISignal;
            if (signal != null && signal.ValueType == RuntimeValueType.INT && signal.Bitcount > 0 && signal.Bitcount <= 64)
            {
                // The raw range of the bits, scaled by the first linear encoding.
                double rawMin = signal.IsSigned ? -Math.Pow(2, signal.Bitcount - 1) : 0;
                double rawMax = signal.IsSigned ? Math.Pow(2, signal.Bitcount - 1) - 1 : Math.Pow(2, signal.Bitcount) - 1;
                ILinearEncoding encoding = signal.HasLinearEncodings ? signal.LinearEncodingAccess.LinearEncodings.First() : null;
                return Calculated(rawMin, rawMax, encoding != null ? encoding.Factor : 1, encoding != null ? encoding.Offset : 0);
            }
            IDataTypeDeclaration declaration = dbObject as IDataTypeDeclaration;
            if (declaration == null)
            {
                return sNone;
            }
            // A type definition stands for the type it declares.
            IDataType dataType = declaration.DataType;
            while (dataType is IDataTypeDeclaration)
            {
                dataType = ((IDataTypeDeclaration)dataType).DataType;
            }
            // Like a signal, a declaration is scaled by its first linear encoding.
            ILinearEncodingAccess linear = declaration.SignalEncodingAccess as ILinearEncodingAccess;
            ILinearEncoding scale = linear != null ? linear.LinearEncodings.FirstOrDefault() : null;
            double factor = scale != null ? scale.Factor : 1;
            double offset = scale != null ? scale.Offset : 0;
            IEnumDataType enumType = dataType as IEnumDataType;
            if (enumType != null && enumType.EnumElements.OfType<IEnumElementUInt32>().Any())
            {
                var values = enumType.EnumElements.OfType<IEnumElementUInt32>().Select(e => (double)e.Value).ToList();
                return Calculated(values.Min(), values.Max(), factor, offset);
            }
            ICommonDataType commonType = dataType as ICommonDataType;
            if (commonType != null)
            {
                switch (commonType.BaseDataType)
                {
                    case CommonBaseDataType.Boolean: return Calculated(0, 1, factor, offset);
                    case CommonBaseDataType.SignedChar: return Calculated(sbyte.MinValue, sbyte.MaxValue, factor, offset);
                    case CommonBaseDataType.UnsignedChar: return Calculated(byte.MinValue, byte.MaxValue, factor, offset);
                    case CommonBaseDataType.SignedShort: return Calculated(short.MinValue, short.MaxValue, factor, offset);
                    case CommonBaseDataType.UnsignedShort: return Calculated(ushort.MinValue, ushort.MaxValue, factor, offset);
                    case CommonBaseDataType.SignedLong: return Calculated(int.MinValue, int.MaxValue, factor, offset);
                    case CommonBaseDataType.UnsignedLong: return Calculated(uint.MinValue, uint.MaxValue, factor, offset);
                }
            }
            return sNone;
        }

        private static string Displayed(double value, RangeMinMaxType type)
        {
            return type == RangeMinMaxType.Arbitrary ? string.Empty : value.ToString(CultureInfo.InvariantCulture);
        }

        public static double GetRangeMin(object dbObject) { return RangeOf(dbObject).Min; }

        public static double GetRangeMax(object dbObject) { return RangeOf(dbObject).Max; }

        public static RangeMinMaxType GetRangeMinType(object dbObject) { return RangeOf(dbObject).MinType; }

        public static RangeMinMaxType GetRangeMaxType(object dbObject) { return RangeOf(dbObject).MaxType; }

        public static string GetDisplayedMin(object dbObject)
        {
            Range range = RangeOf(dbObject);
            return Displayed(range.Min, range.MinType);
        }

        public static string GetDisplayedMax(object dbObject)
        {
            Range range = RangeOf(dbObject);
            return Displayed(range.Max, range.MaxType);
        }
    }
}
