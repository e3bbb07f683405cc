// Test-only stand-in for the one PresentationFramework type that the converters under test implement:
// Mono has no PresentationFramework, so without it no class that implements IValueConverter loads.
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
    }
}
