using System;
using System.Globalization;
using System.Windows.Data;

namespace TiltShiftStudio
{
	/// <summary>
	/// Shows a time in 100 ns ticks as "mm:ss.fff", the form of TriggerTimeString. With
	/// ConverterParameter "Seconds" it gives the time in seconds instead, and ConvertBack turns
	/// seconds back into ticks.
	/// </summary>
	public class TimeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			long ticks = System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
			if ((parameter as string) == "Seconds")	return (double)ticks / TimeSpan.TicksPerSecond;
			long m512 = ticks / TimeSpan.TicksPerMillisecond;
			long m1 = m512 / 1000;
			long m2 = m512 % 1000;
			return string.Format(CultureInfo.InvariantCulture, "{0:D2}:{1:D2}.{2:D3}", m1 / 60, m1 % 60, m2);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// An emptied box (null) gives 0.
			return (long)Math.Round(System.Convert.ToDouble(value, CultureInfo.InvariantCulture) * TimeSpan.TicksPerSecond);
		}
	}
}
