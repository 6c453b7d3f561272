/*
 * Converts between a stored gas index and a key of ConfigParam.GasParams for binding. Convert
 * returns the key of the first entry whose GasIndex matches the value. ConvertBack looks up the
 * key and returns that entry's GasIndex. When GasParams is empty, the value passes through
 * unchanged in both directions.
 */
using System;
using System.Windows.Data;

namespace LayerParamPlane
{
    [ValueConversion(typeof(int), typeof(int))]
    internal class GasIndexConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            if (ConfigParam.GasParams.Count == 0)
            {
                return value;
            }
            // Stays 0 when no entry matches. For example, with GasParams {1: GasIndex 5}, a value
            // of 5 gives 1 and a value of 7 gives 0.
            var index = 0;
            foreach (var keyValuePair in ConfigParam.GasParams)
            {
                var gasParam = keyValuePair.Value;
                // Convert.ToInt32 turns null into 0, so a null value matches an entry whose
                // GasIndex is 0.
                if (System.Convert.ToInt32(value) != gasParam.GasIndex)
                {
                    continue;
                }
                index = keyValuePair.Key;
                break;
            }
            return index;
        }

        public object ConvertBack(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            if (ConfigParam.GasParams.Count == 0)
            {
                return value;
            }
            int index;
            // Text that does not parse, or a key that is missing, is returned as it came. For
            // example, "1" with GasParams {1: GasIndex 5} gives 5.
            if (value == null || !int.TryParse(value.ToString(), out index) || !ConfigParam.GasParams.ContainsKey(index))
            {
                return value;
            }
            return ConfigParam.GasParams[index].GasIndex;
        }
        #endregion
    }
}
