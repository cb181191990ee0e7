namespace USHistoryFlashcards.Graphics
{
    /// <summary>
    /// A colour in hue, saturation and value form, as ColorUtility.ColorToHsv returns it.
    /// </summary>
    internal class HsvColor
    {
        public HsvColor(double hue, double saturation, double value)
        {
            Hue = hue;
            Saturation = saturation;
            Value = value;
        }

        /// <summary>
        /// Hue in degrees, 0..360.
        /// </summary>
        public double Hue { get; private set; }

        /// <summary>
        /// Saturation, 0..1.
        /// </summary>
        public double Saturation { get; private set; }

        /// <summary>
        /// Value (brightness), 0..1.
        /// </summary>
        public double Value { get; private set; }
    }
}
