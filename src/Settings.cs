using System;
using System.ComponentModel;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Media;

namespace USHistoryFlashcards
{
    /// <summary>
    /// The user's settings, kept in the application's isolated storage settings. Changes are live
    /// until Save stores them or Reload puts the saved values back.
    /// </summary>
    public class Settings : INotifyPropertyChanged
    {
        #region Fields

        static Settings instance;

        bool playMode;
        int advanceDelay;
        bool autoPrompt;
        bool checkLinkedImages;
        LinearGradientBrush cardFrontBackground;
        LinearGradientBrush cardBackBackground;

        #endregion


        #region Public properties

        /// <summary>
        /// The one settings object, read from storage when first used.
        /// </summary>
        public static Settings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Settings();
                }
                return instance;
            }
        }

        /// <summary>
        /// True plays right/wrong, false plays spaced repetition.
        /// </summary>
        public bool PlayMode
        {
            get { return playMode; }
            set { playMode = value; NotifyPropertyChanged("PlayMode"); }
        }

        /// <summary>
        /// Seconds before play advances to the next card; above 0.
        /// </summary>
        public int AdvanceDelay
        {
            get { return advanceDelay; }
            set { advanceDelay = value; NotifyPropertyChanged("AdvanceDelay"); }
        }

        /// <summary>
        /// Whether play asks for the answer by itself.
        /// </summary>
        public bool AutoPrompt
        {
            get { return autoPrompt; }
            set { autoPrompt = value; NotifyPropertyChanged("AutoPrompt"); }
        }

        /// <summary>
        /// Whether the app asks at start-up to load linked images that are not loaded.
        /// </summary>
        public bool CheckLinkedImages
        {
            get { return checkLinkedImages; }
            set { checkLinkedImages = value; NotifyPropertyChanged("CheckLinkedImages"); }
        }

        /// <summary>
        /// Background of card fronts: a linear gradient of two stops.
        /// </summary>
        public LinearGradientBrush CardFrontBackground
        {
            get { return cardFrontBackground; }
            set { cardFrontBackground = value; NotifyPropertyChanged("CardFrontBackground"); }
        }

        /// <summary>
        /// Background of card backs: a linear gradient of two stops.
        /// </summary>
        public LinearGradientBrush CardBackBackground
        {
            get { return cardBackBackground; }
            set { cardBackBackground = value; NotifyPropertyChanged("CardBackBackground"); }
        }

        #endregion


        #region Public methods

        /// <summary>
        /// Stores the current values.
        /// </summary>
        public void Save()
        {
            IsolatedStorageSettings store = IsolatedStorageSettings.ApplicationSettings;

            store["PlayMode"] = playMode;
            store["AdvanceDelay"] = advanceDelay;
            store["AutoPrompt"] = autoPrompt;
            store["CheckLinkedImages"] = checkLinkedImages;
            // Brushes are stored as their two stop colours, "#AARRGGBB,#AARRGGBB".
            store["CardFrontBackground"] = BrushToString(cardFrontBackground);
            store["CardBackBackground"] = BrushToString(cardBackBackground);
            store.Save();
        }

        /// <summary>
        /// Puts the saved values back (defaults where nothing is saved), undoing live edits.
        /// </summary>
        public void Reload()
        {
            Reset();

            IsolatedStorageSettings store = IsolatedStorageSettings.ApplicationSettings;
            bool flag;
            int number;
            string text;

            if (store.TryGetValue<bool>("PlayMode", out flag))
                PlayMode = flag;
            if (store.TryGetValue<int>("AdvanceDelay", out number))
                AdvanceDelay = number;
            if (store.TryGetValue<bool>("AutoPrompt", out flag))
                AutoPrompt = flag;
            if (store.TryGetValue<bool>("CheckLinkedImages", out flag))
                CheckLinkedImages = flag;
            if (store.TryGetValue<string>("CardFrontBackground", out text))
                CardFrontBackground = BrushFromString(text);
            if (store.TryGetValue<string>("CardBackBackground", out text))
                CardBackBackground = BrushFromString(text);
        }

        /// <summary>
        /// Sets the defaults; they are kept only once Save is called.
        /// </summary>
        public void Reset()
        {
            PlayMode = true;
            AdvanceDelay = 5;
            AutoPrompt = false;
            CheckLinkedImages = true;
            CardFrontBackground = CreateBrush(Colors.White, Color.FromArgb(0xFF, 0xDD, 0xE6, 0xF0));
            CardBackBackground = CreateBrush(Colors.White, Color.FromArgb(0xFF, 0xF0, 0xE8, 0xD0));
        }

        /// <summary>
        /// Reads a stored true/false setting; false when it was never stored.
        /// </summary>
        public static bool GetSetting(string name)
        {
            bool value;
            return IsolatedStorageSettings.ApplicationSettings.TryGetValue<bool>(name, out value) && value;
        }

        #endregion


        #region Private methods

        Settings()
        {
            Reload();
        }

        static LinearGradientBrush CreateBrush(Color start, Color stop)
        {
            LinearGradientBrush brush = new LinearGradientBrush();
            brush.StartPoint = new Point(0, 0);
            brush.EndPoint = new Point(0, 1);
            brush.GradientStops.Add(new GradientStop() { Color = start, Offset = 0 });
            brush.GradientStops.Add(new GradientStop() { Color = stop, Offset = 1 });
            return brush;
        }

        static string BrushToString(LinearGradientBrush brush)
        {
            return ColorToString(brush.GradientStops[0].Color) + "," + ColorToString(brush.GradientStops[1].Color);
        }

        static LinearGradientBrush BrushFromString(string text)
        {
            string[] colors = text.Split(',');
            return CreateBrush(ColorFromString(colors[0]), ColorFromString(colors[1]));
        }

        static string ColorToString(Color color)
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
        }

        static Color ColorFromString(string text)
        {
            uint argb = uint.Parse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion


        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
