/*
 * Turns a slider value into a brush of the hue it gives, at full saturation and full value.
 */
using pelneza.Models;
using Avalonia.Data.Converters;
using Avalonia.Media;
using System;
using System.Globalization;
using HsvColor = pelneza.Models.HsvColor;

namespace pelneza.RemoveMarkConverter
{
    public class SliderValueToBrushConvert : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToInt32 rounds half to even: 120.5 gives 120 and 121.5 gives 122. The
            // colour's string form is then parsed back into a brush.
            return Brush.Parse(HsvColor.RGBFromHSV(new HsvColor(System.Convert.ToInt32(value), 1, 1)).ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Always returns 0, whatever brush is passed back.
            return 0;
        }
    }
}
