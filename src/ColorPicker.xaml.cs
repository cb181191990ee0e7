using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using USHistoryFlashcards.Graphics;

namespace USHistoryFlashcards
{
    /// <summary>
    /// Picks a colour from a hue strip and a saturation/value square; BrushPickerDropDown shows it
    /// in a ChildWindow and reads SelectedColor when the window closes.
    /// </summary>
    public partial class ColorPicker : UserControl
    {
        private ColorUtility colorUtility = new ColorUtility();
        private double hue;
        private double saturation;
        // The HSV value, 0..1 (named apart from the setters' value).
        private double brightness;
        // True while a pick sets SelectedColor, so hue, saturation and value are kept as picked
        // rather than recomputed from the colour (a grey would lose its hue).
        private bool picking = false;
        // The area being dragged over with the mouse captured, or null.
        private FrameworkElement dragArea = null;

        public ColorPicker()
        {
            InitializeComponent();
            ShowSelectedColor();
        }

        /// <summary>
        /// Gets or sets the selected colour.
        /// </summary>
        public Color SelectedColor
        {
            get
            {
                return (Color)GetValue(SelectedColorProperty);
            }
            set
            {
                SetValue(SelectedColorProperty, value);
            }
        }
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker), new PropertyMetadata(Colors.White, OnSelectedColorChanged));
        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ColorPicker).ShowSelectedColor();
        }

        private void ShowSelectedColor()
        {
            if (!picking)
            {
                HsvColor hsv = colorUtility.ColorToHsv(SelectedColor);
                hue = hsv.Hue;
                saturation = hsv.Saturation;
                brightness = hsv.Value;
            }
            UpdateView();
        }

        /// <summary>
        /// Moves the markers to the current hue, saturation and value and shows the colour.
        /// </summary>
        private void UpdateView()
        {
            HueBackground.Fill = new SolidColorBrush(colorUtility.ColorFromHsv(hue, 1, 1));
            Canvas.SetTop(HueMarker, hue / 360 * HueArea.Height - HueMarker.Height / 2);
            Canvas.SetLeft(SaturationValueMarker, saturation * SaturationValueArea.Width - SaturationValueMarker.Width / 2);
            Canvas.SetTop(SaturationValueMarker, (1 - brightness) * SaturationValueArea.Height - SaturationValueMarker.Height / 2);
            SelectedColorSwatch.Fill = new SolidColorBrush(SelectedColor);
            SelectedColorText.Text = colorUtility.ToColorString(SelectedColor);
        }

        /// <summary>
        /// Takes the hue, or the saturation and value, from a point in the dragged area.
        /// </summary>
        private void Pick(Point position)
        {
            double x = Math.Max(0, Math.Min(1, position.X / dragArea.Width));
            double y = Math.Max(0, Math.Min(1, position.Y / dragArea.Height));
            if (dragArea == HueArea)
            {
                hue = colorUtility.ColorToHsv(colorUtility.ColorFromSpectrum(y)).Hue;
            }
            else
            {
                saturation = x;
                brightness = 1 - y;
            }

            picking = true;
            SelectedColor = colorUtility.ColorFromHsv(hue, saturation, brightness);
            picking = false;
            // The markers move even when the colour stays the same (e.g. a new hue on a grey).
            UpdateView();
        }

        private void Area_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragArea = (FrameworkElement)sender;
            dragArea.CaptureMouse();
            Pick(e.GetPosition(dragArea));
        }

        private void Area_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragArea == sender)
            {
                Pick(e.GetPosition(dragArea));
            }
        }

        private void Area_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (dragArea == sender)
            {
                dragArea.ReleaseMouseCapture();
            }
        }

        private void Area_LostMouseCapture(object sender, MouseEventArgs e)
        {
            dragArea = null;
        }
    }
}
