/*
 * Holds a colour as hue, saturation and value and turns it into an opaque Avalonia RGB colour by
 * the hue-sector formula.
 */
using System;

namespace pelneza.Models
{
    /// <summary>
    /// A colour as hue (degrees), saturation and value (0 to 1).
    /// </summary>
    public class HsvColor
    {
        public double H { get; set; }
        public double S { get; set; }
        public double V { get; set; }

        public HsvColor(double h, double s, double v)
        {
            H = h;
            S = s;
            V = v;
        }

        /// <summary>
        /// Converts to an opaque RGB colour; a hue outside 0-360 wraps round.
        /// </summary>
        public static Avalonia.Media.Color RGBFromHSV(HsvColor hsv)
        {
            // The double modulo wraps negative hues too: -30 gives 330, so h is 5.5.
            double h = ((hsv.H % 360) + 360) % 360 / 60;
            int i = (int)Math.Floor(h) % 6;
            double f = h - Math.Floor(h);
            double p = hsv.V * (1 - hsv.S);
            double q = hsv.V * (1 - hsv.S * f);
            double t = hsv.V * (1 - hsv.S * (1 - f));
            // Each sector puts one channel at V; e.g. H 0, S 1, V 1 gives t 0, p 0, so red.
            double[] rgb = i switch
            {
                0 => new[] { hsv.V, t, p },
                1 => new[] { q, hsv.V, p },
                2 => new[] { p, hsv.V, t },
                3 => new[] { p, q, hsv.V },
                4 => new[] { t, p, hsv.V },
                _ => new[] { hsv.V, p, q },
            };
            // Channels from 0 to 1 scale to bytes, e.g. 0.5 gives 128.
            return Avalonia.Media.Color.FromRgb((byte)Math.Round(rgb[0] * 255), (byte)Math.Round(rgb[1] * 255), (byte)Math.Round(rgb[2] * 255));
        }
    }
}
