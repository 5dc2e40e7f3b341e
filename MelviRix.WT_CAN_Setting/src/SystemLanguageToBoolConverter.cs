/*
 * Maps a SystemLanguage to a checked state: the binding parameter holds the enum's integer value,
 * and the result is true when the two match; converting back yields that language only when
 * checked.
 */
using System;
using System.Windows.Data;

namespace MelviRix.WT_CAN_Setting
{
    public class SystemLanguageToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((int)(SystemLanguage)value == int.Parse(parameter.ToString()));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An unchecked control returns Binding.DoNothing, so a button turning off does not
            // overwrite the language chosen by the one turning on.
            if (!(bool)value) return Binding.DoNothing;
            return (SystemLanguage)int.Parse(parameter.ToString());
        }
    }
}
