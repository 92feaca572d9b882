using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.General.PrimitiveUtils;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using System.Collections.Generic;

namespace pelriVio.UtilsMirror.Revit
{
    /// <summary>
    /// Writes values into the parameters of elements.
    /// </summary>
    public static class SharedParameterHandler
    {
        /// <summary>
        /// Writes each value into the element's instance parameter of that name, in its own
        /// transaction. Returns false when a parameter is missing, read-only or does not take the
        /// value; the others are written all the same.
        /// </summary>
        public static bool SynchronizeInstanceParams(Element element, IDictionary<string, string> values)
        {
            bool bAllWritten = true;
            using (LinTransaction t = TransactionManager.getTransaction(element.Document, "Synchronize instance parameters", true))
            {
                foreach (KeyValuePair<string, string> value in values)
                {
                    Parameter p = element.LookupParameter(value.Key);
                    if (p == null || p.IsReadOnly || !setValue(p, value.Value))
                    {
                        bAllWritten = false;
                    }
                }
                t.commit();
            }
            return bAllWritten;
        }

        private static bool setValue(Parameter p, string value)
        {
            switch (p.StorageType)
            {
                case StorageType.String:
                    return p.Set(value ?? "");
                case StorageType.Integer:
                    int i;
                    return int.TryParse(value, out i) && p.Set(i);
                case StorageType.Double:
                    return LinConvert.isConvertableToDouble(value) && p.Set(LinConvert.stringToDouble(value));
                default:
                    return false;
            }
        }
    }
}
