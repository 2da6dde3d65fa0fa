// Working replacement of the platform framework (stubs/, see README): value defaults and conversions.
using System;
using System.Globalization;

namespace Welririx.Core
{
    /// <summary>The values that stand for "no value" in components and controls.</summary>
    public static class NullDefault
    {
        public const string StringDefault = "";
        public const int IntDefault = 0;
        public const decimal DecimalDefault = 0m;
        public const bool BoolDefault = false;
        public static readonly DateTime DateTimeDefault = DateTime.MinValue;
    }

    /// <summary>Lenient conversions of control and database values: what cannot be read gives the null default.</summary>
    public static class Converter
    {
        static bool IsEmpty(object value)
        {
            return value == null || value is DBNull || (value is string && ((string)value).Trim().Length == 0);
        }

        public static int CastToInt(object value)
        {
            if (IsEmpty(value)) return NullDefault.IntDefault;
            if (value is Enum) return Convert.ToInt32(value);
            int i;
            if (value is string)
                return int.TryParse(((string)value).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : NullDefault.IntDefault;
            try { return Convert.ToInt32(value, CultureInfo.InvariantCulture); }
            catch (Exception) { return NullDefault.IntDefault; }
        }

        public static int ConvertToInt32(object value)
        {
            return CastToInt(value);
        }

        public static string CastToString(object value)
        {
            if (value == null || value is DBNull) return null;
            if (value is IFormattable) return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            return value.ToString();
        }

        public static decimal ConvertToDecimal(object value)
        {
            if (IsEmpty(value)) return NullDefault.DecimalDefault;
            decimal d;
            if (value is string)
            {
                string s = ((string)value).Trim();
                return decimal.TryParse(s, NumberStyles.Number | NumberStyles.AllowCurrencySymbol, CultureInfo.InvariantCulture, out d)
                    || decimal.TryParse(s, NumberStyles.Currency, CultureInfo.CurrentCulture, out d) ? d : NullDefault.DecimalDefault;
            }
            try { return Convert.ToDecimal(value, CultureInfo.InvariantCulture); }
            catch (Exception) { return NullDefault.DecimalDefault; }
        }
    }
}
