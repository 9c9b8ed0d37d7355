/*
 * Provides a multi-binding converter that gives a fill width from a fraction and an available
 * width.
 */
using Avalonia.Data.Converters;
using System.Globalization;

namespace Launcher.App.ViewModels;

public static class Converters
{
    /// Ширина заполненной части шкалы: доля, умноженная на доступную ширину.
    public static readonly IMultiValueConverter FractionWidth = new FractionWidthConverter();

    private sealed class FractionWidthConverter : IMultiValueConverter
    {
        public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            // Missing or non-double inputs count as 0 and the fraction is clamped, so 1.4 and 200
            // give 200.
            var fraction = values.Count > 0 && values[0] is double f ? Math.Clamp(f, 0, 1) : 0;
            var width = values.Count > 1 && values[1] is double w ? w : 0;
            return width * fraction;
        }
    }
}
