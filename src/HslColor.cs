/*
 * Stores a colour as hue, saturation and lightness on a 0..1 scale and converts between that and
 * RGB Color values. Each setter raises PropertyChanged on every assignment, even of an equal
 * value, which lets a listener force a recompute, while the constructors set the fields directly
 * and raise nothing. The argument orders differ: the constructor takes hue, saturation, lightness,
 * while the raw ConvertFromHsl overload takes hue, lightness, saturation.
 */
using System;
using System.Windows.Media;
using System.ComponentModel;

namespace CausticsGeneratorGUI
{
    public class HslColor
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public static Color ConvertFromHsl(HslColor hslColor)
        {
            return ConvertFromHsl(hslColor.Hue, hslColor.Lightness, hslColor.Saturation);
        }

        public static Color ConvertFromHsl(double h, double l, double s)
        {
            // Hue arrives as 0..1 and is turned into degrees. For red (h 0, s 1, l 0.5), q = 1 and
            // p = 0, so red = QqhToRgb(0, 1, 120) = 1, green at 0 gives 0, and blue at -120 wraps
            // to 240 and gives 0, which yields (255, 0, 0).
            h *= 360.0;

            double q, p;

            if (l <= 0.5f)
            {
                q = l * (1.0 + s);
            }
            else
            {
                q = (l + s) - (l * s);
            }

            p = (2.0 * l) - q;

            double tr, tg, tb;

            if (s == 0)
            {
                tr = l;
                tg = l;
                tb = l;
            }
            else
            {
                tr = QqhToRgb(p, q, h + 120.0);
                tg = QqhToRgb(p, q, h);
                tb = QqhToRgb(p, q, h - 120.0);
            }

            tr *= 255.0;
            tg *= 255.0;
            tb *= 255.0;

            // Casting to byte truncates, so 127.9 becomes 127.
            return Color.FromRgb((byte)tr, (byte)tg, (byte)tb);
        }

        public static Double QqhToRgb(double q1, double q2, double hue)
        {
            // A single turn of wrapping covers the -120..480 range that ConvertFromHsl passes, and
            // 360 itself falls through to q1 just as 0 does. The result rises from q1 to q2 over
            // 0..60 degrees, holds q2 up to 180, falls back over 180..240 and stays at q1 beyond
            // that.
            if (hue > 360) hue -= 360;
            else if (hue < 0) hue += 360;

            if (hue < 60) return q1 + (q2 - q1) * hue / 60.0;
            if (hue < 180) return q2;
            if (hue < 240) return q1 + (q2 - q1) * (240 - hue) / 60.0;

            return q1;
        }

        public static HslColor ConvertToHls(Color color)
        {
            double delta, value, min;
            double h = 0;
            double l = 0;
            double s = 0;
            double r = color.R / 255.0;
            double g = color.G / 255.0;
            double b = color.B / 255.0;

            value = r;
            if (value < g)
            {
                value = g;

            }

            if (value < b)
            {
                value = b;
            }

            min = r;
            if (min > g)
            {
                min = g;
            }
            if (min > b)
            {
                min = b;
            }

            delta = value - min;

            l = (value + min) / 2.0;

            // Nearly equal channels mean grey, which gets saturation 0 and hue 0.
            if (Math.Abs(delta) < 1E-5)
            {
                s = 0;
                h = 0; // undefined
            }

            else
            {

                if (l <= 0.5)
                {
                    s = delta / (value + min);
                }
                else
                {
                    s = delta / (2.0f - value - min);
                }

                double del_R = (value - r) / delta;
                double del_G = (value - g) / delta;
                double del_B = (value - b) / delta;

                // Hue comes from the largest channel, offset by 0, 2 or 4 sixths of the circle for
                // red, green or blue. For example, RGB (255, 128, 0) gives delta 1, lightness 0.5,
                // saturation 1 and h = 1 - 0.498 = 0.502, which is 30.1 degrees, or 0.0837 after
                // scaling.
                if (r == value)
                {
                    h = del_B - del_G;
                }
                else if (g == value)
                {
                    h = 2.0 + del_R - del_B;
                }
                else
                {
                    h = 4.0 + del_G - del_R;
                }



                h *= 60.0;
                if (h < 0.0) h += 360;
                h /= 360.0;
            }

            return new HslColor(h, s, l);
        }

        private double hue;

        public double Hue
        {
            set
            {
                this.hue = value;
                OnPropertyChanged("Hue");
            }
            get
            {
                return hue;
            }
        }

        private double lightness;

        public double Lightness
        {
            get
            {
                return lightness;
            }
            set
            {
                this.lightness = value;
                OnPropertyChanged("Lightness");
            }
        }

        private double saturation;
        
        public double Saturation
        {
            get
            {
                return saturation;
            }
            set
            {
                this.saturation = value;
                OnPropertyChanged("Saturation");
            }
        }

        public HslColor(double h, double s, double l)
        {
            this.hue = h;
            this.saturation = s;
            this.lightness = l;
        }

        /// <summary>
        /// Copies the three values only; subscribers to the source's PropertyChanged are not
        /// carried over.
        /// </summary>
        public HslColor(HslColor hslColor)
        {
            
            this.hue =  hslColor.hue;
            this.saturation = hslColor.saturation;
            this.lightness = hslColor.lightness;
        }

        public override string ToString()
        {
            return string.Format("H: {0:0.00} S: {1:0.00} L: {2:0.00}", Hue, Saturation, Lightness);
        }
    }
}
