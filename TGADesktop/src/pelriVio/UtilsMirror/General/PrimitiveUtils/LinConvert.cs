using System;
using System.Globalization;
using System.Windows;
using System.Windows.Interop;

namespace pelriVio.UtilsMirror.General.PrimitiveUtils
{
    /// <summary>
    /// Helper class to convert stuff to universal strings (for communication with the platform).
    /// </summary>
    public class LinConvert
    {
        /// <summary>
        /// C# is difficult on use with internationalization due to decimal separator variations (comma vs point), error-prone.
        /// This is the way of controlling that.
        /// </summary>
        private static NumberFormatInfo nfi = new NumberFormatInfo() {
            NumberDecimalSeparator = "."
            , NumberGroupSeparator = ""
            , NumberNegativePattern = 1 // (default anyway)
            , CurrencyDecimalSeparator = "."
            , CurrencyGroupSeparator = ""
            , NegativeSign = "-"
        };

        /// <summary>
        /// CAD programs are inconsistent on how the value is returned somethings more than once. Wrongly, like "1,234,234,234,234.22".
        /// </summary>
        private static NumberFormatInfo nfiFallbackForReading = new NumberFormatInfo()
        {
            NumberDecimalSeparator = ","
            , NumberGroupSeparator = ""
            , NumberNegativePattern = 1 // (default anyway)
            , CurrencyDecimalSeparator = ","
            , CurrencyGroupSeparator = ""
            , NegativeSign = "-"
        };

        /// <summary>
        /// Convert a double value to a string for external communication.
        /// </summary>
        public static string doubleToString(double toBeConverted)
        {
            // Dot decimal separator and no grouping, e.g. -1234.5 gives "-1234.5".
            return toBeConverted.ToString(nfi);
        }

        public static string doubleToString(double toBeConverted, int decimalPlaces)
        {
            // Negative counts are clamped to 0; F rounds to the count, e.g. 1234.5678 with 2 gives
            // "1234.57".
            if (decimalPlaces <= 0)
            {
                decimalPlaces = 0;                
            }

            string format = string.Format("F{0}", decimalPlaces);
            return toBeConverted.ToString(format, nfi);
        }

        /// <summary>
        /// Convert a string value to a double for external communication.
        /// </summary>
        public static double stringToDouble(string toBeConverted)
        {
            // Null, empty or whitespace-only input yields 0 instead of an exception.
            if (string.IsNullOrWhiteSpace(toBeConverted))
            {
                return 0.0;
            }

            // Sometimes comma is used. .NET understands like "10,12" or "10,12.01". CAD programs do this ("1,010,100,121.22") so we have to help a little.
            // Problem is, the comma could be first the thousands separator and then the decimal separator, in the same string.
            // Let's look for this specific case which will throw a proper exception if only "-" char is used for decimal separator for example.

            try
            {
                // Comma without a dot is read as a decimal comma first, e.g. "-1,2" gives -1.2; if
                // that fails, the dot format below is tried.
                if (toBeConverted.IndexOf(",") > -1 && toBeConverted.IndexOf(".") == -1)
                {
                    return Convert.ToDouble(toBeConverted, nfiFallbackForReading);
                }
            }
            catch (System.Exception) { }
            /////

            // Convert.ToDouble is able to identify negative signs with parenthesis, ie, "(100.12)".

            try
            {
                // executeUnitTests expects mixed separators such as "100,000.00" and "100.000,00"
                // to end in an exception.
                return Convert.ToDouble(toBeConverted, nfi);
            }
            catch (System.Exception)
            {
                // Let's try a fallback, given that many Revit-like programs use comma instead of dot...
                try
                {
                    // Last attempt with the comma format; its exception reaches the caller.
                    return Convert.ToDouble(toBeConverted, nfiFallbackForReading);
                }
                catch (System.Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Indicates if is convertable. Useful for avoiding inputting exceptions.
        /// </summary>
        /// <param name="toBeConverted">The victim string.</param>
        /// <returns>Success indicator</returns>
        public static bool isConvertableToDouble(string toBeConverted)
        {
            try
            {
                // Any parse exception means false; empty input counts as convertible because it
                // yields 0.
                stringToDouble(toBeConverted);
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A method for running tests to all the other methods. Can be executed unlimited times. Used for autoamtic testing.
        /// </summary>
        public static bool executeUnitTests()
        {
            // Returns true only if every case passes; results are compared with ==, so a parse
            // must give exactly the literal's double.
            bool bOk = true;

            bool bExceptionRelevant = true;
            double result = -1.0;
            try
            {
                result = stringToDouble("");
            }
            catch (System.Exception)
            {
                bExceptionRelevant = false;
            }
            bOk = bOk && bExceptionRelevant && result == 0.0;

            bExceptionRelevant = true;
            result = -1.0;
            try
            {
                result = stringToDouble("-1,2");
            }
            catch (System.Exception)
            {
                bExceptionRelevant = false;
            }
            bOk = bOk && bExceptionRelevant && result == -1.2;

            bExceptionRelevant = true;
            result = -1.0;
            try
            {
                result = stringToDouble("-1.2");
            }
            catch (System.Exception)
            {
                bExceptionRelevant = false;
            }
            bOk = bOk && bExceptionRelevant && result == -1.2;

            // From here on an exception is the expected outcome.
            bExceptionRelevant = false;
            try
            {
                stringToDouble("100,000.00");
            }
            catch (System.Exception)
            {
                bExceptionRelevant = true;
            }
            bOk &= bExceptionRelevant;

            bExceptionRelevant = false;
            try
            {
                stringToDouble("100.000,00");
            }
            catch (System.Exception)
            {
                bExceptionRelevant = true;
            }
            bOk &= bExceptionRelevant;

            bExceptionRelevant = false;
            try
            {
                stringToDouble("asdf");
            }
            catch (System.Exception)
            {
                bExceptionRelevant = true;
            }
            bOk &= bExceptionRelevant;

            return bOk;
        }
    }
}
