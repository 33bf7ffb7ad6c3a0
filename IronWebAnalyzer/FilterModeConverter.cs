/*
 * One-way WPF value converter that turns a URL analyze mode into the label shown in the interface.
 */
using System;
using WebAnalyzer;
using WebAnalyzer.Analyzers;
using UrlInfo = WebAnalyzer.UrlInfo;
using System.Windows.Data;

namespace IronWebAnalyzer
{
    [ValueConversion(typeof(UrlInfo.AnalyzeModes), typeof(string))]
    public class FilterModeConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null, or an enum value that none of the three cases matches, falls through to
            // "UNKNOWN", while a boxed value of another type makes the cast throw.
            if (value != null)
            {
                switch ((UrlInfo.AnalyzeModes)value)
                {
                    case UrlInfo.AnalyzeModes.FullAnalyze:
                        return "Full Analyze";
                    case UrlInfo.AnalyzeModes.HeadAnalyze:
                        return "Head Download";
                    case UrlInfo.AnalyzeModes.NotAnalyze:
                        return "Not Analyze";
                }
            }
            return "UNKNOWN";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A label cannot be mapped back to a mode, so this converter suits only one-way
            // bindings.
            throw new NotSupportedException();
        }

        #endregion
    }
}
