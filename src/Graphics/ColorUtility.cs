/*
 * Converts between colours and numbers: a 0–1 spectrum position to a fully saturated hue, HSV
 * values to an RGB colour and back, and a colour to a string built from its three components. The
 * methods keep no state and work on the Windows Media Color type.
 */
using h;
using System;

namespace USHistoryFlashcards.Graphics
{
    internal class ColorUtility
    {
        private const byte MinComponent = 0;

        private const byte MaxComponent = 255;

        public System.Windows.Media.Color ColorFromSpectrum(double position)
        {
            // Scales 0–1 to 0–1530 so each of six 255-wide segments covers one hue transition;
            // e.g. 0.25 gives 382.5, rising 127, falling 128 and segment 1, so the colour is
            // (128,255,0).
            position *= 6 * 255;
            byte rising = (byte)(position % 255);
            byte falling = (byte)(255 - rising);
            switch ((int)(position / 255))
            {
                case 0: return System.Windows.Media.Color.FromArgb(
                    MaxComponent, MaxComponent, rising, MinComponent);
                case 1: return System.Windows.Media.Color.FromArgb(
                    MaxComponent, falling, MaxComponent, MinComponent);
                case 2: return System.Windows.Media.Color.FromArgb(
                    MaxComponent, MinComponent, MaxComponent, rising);
                case 3: return System.Windows.Media.Color.FromArgb(
                    MaxComponent, MinComponent, falling, MaxComponent);
                case 4: return System.Windows.Media.Color.FromArgb(
                    MaxComponent, rising, MinComponent, MaxComponent);
                case 5: return System.Windows.Media.Color.FromArgb(
                    MaxComponent, MaxComponent, MinComponent, falling);
                // A position of exactly 1 lands in segment 6 with rising 0, giving pure red like
                // position 0; a larger position falls through to black.
                case 6: return System.Windows.Media.Color.FromArgb(
                    MaxComponent, MaxComponent, rising, MinComponent);
            }
            return System.Windows.Media.Colors.Black;
        }

        public string ToColorString(System.Windows.Media.Color color)
        {
            return string.Format(av.ari(8346),
                color.R.ToString(av.ari(8370)),
                color.G.ToString(av.ari(8378)),
                color.B.ToString(av.ari(8386)));
        }

        public System.Windows.Media.Color ColorFromHsv(double hue, double saturation, double value)
        {
            hue /= 360;
            if (saturation > 0)
            {
                // Any hue of 360 degrees or more becomes 0 rather than being reduced modulo 360,
                // so 400 maps to red.
                if (hue >= 1) hue = 0;
                hue = 6 * hue;
                int sector = (int)Math.Floor(hue);
                // For hue 90, saturation 1 and value 1: hue becomes 1.5, sector 1, low 0, falling
                // rounds 127.5 to 128, high 255, so case 1 returns (128,255,0).
                byte low = (byte)(Math.Round(255 * value * (1 - saturation)));
                byte falling = (byte)(Math.Round(255 * value * (1 - saturation * (hue - sector))));
                byte rising = (byte)(Math.Round(255 * value * (1 - saturation * (1 - (hue - sector)))));
                byte high = (byte)(Math.Round(255 * value));//max
                switch (sector)
                {
                    case 0: return System.Windows.Media.Color.FromArgb(
                        MaxComponent, high, rising, low);
                    case 1: return System.Windows.Media.Color.FromArgb(
                        MaxComponent, falling, high, low);
                    case 2: return System.Windows.Media.Color.FromArgb(
                        MaxComponent, low, high, rising);
                    case 3: return System.Windows.Media.Color.FromArgb(
                        MaxComponent, low, falling, high);
                    case 4: return System.Windows.Media.Color.FromArgb(
                        MaxComponent, rising, low, high);
                    case 5: return System.Windows.Media.Color.FromArgb(
                        MaxComponent, high, low, falling);
                }
                // A negative hue gives a negative sector and lands here, yielding a fully
                // transparent black.
                return System.Windows.Media.Color.FromArgb(MinComponent, MinComponent, MinComponent, MinComponent);
            }
            // With no saturation the hue is ignored and the value alone sets an equal gray level.
            byte gray = (byte)(value * 255);
            return System.Windows.Media.Color.FromArgb(MaxComponent, gray, gray, gray);
        }

        public HsvColor ColorToHsv(System.Windows.Media.Color color)
        {
            double red = color.R / 255d;
            double green = color.G / 255d;
            double blue = color.B / 255d;
            double max = Math.Max(
                red, Math.Max(green, blue));
            double min = Math.Min(
                red, Math.Min(green, blue));
            // Hue comes out in degrees from 0 up to 360; e.g. (255,128,0) has red as max with
            // green ≥ blue, so hue is 60 × 0.502 ≈ 30.1, saturation 1 and value 1.
            double hue = 0;
            if (max == red)
            {
                if (green >= blue)
                {
                    hue = 60 * (green - blue) / (max - min);
                }
                else
                {
                    hue = 60 * (green - blue) / (max - min) + 360;
                }
            }
            else if (max == green)
            {
                hue = 60 * (blue - red) / (max - min) + 120;
            }
            else if (max == blue)
            {
                hue = 60 * (red - green) / (max - min) + 240;
            }
            double saturation = 0;
            if (max != 0)
            {
                saturation = 1 - min / max;
            }
            // For grays max equals min, so the chosen hue formula divides zero by zero and yields
            // NaN, which is reset to 0 here.
            if (double.IsNaN(hue))
            {
                hue = 0;
            }
            return new HsvColor(hue, saturation, max);
        }
    }
}
