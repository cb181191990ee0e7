/*
 * Shows a header plus an image, passing three dependency properties (source, width and height) on
 * to an Image named PART_Image in the control template. Values are applied in two places: each
 * property's change callback writes straight to the Image once the template has been applied, and
 * OnApplyTemplate copies all three current values when the Image is first found. Values set before
 * the template loads, such as in XAML, still reach the Image because of this order, since the
 * callbacks skip the write while the Image reference is null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace USHistoryFlashcards
{
    public class HeaderedImageControl : HeaderedContentControl
    {
        #region HeaderedImageControl DepedencyProperties

        /// <summary>
        /// Null until OnApplyTemplate finds PART_Image, and stays null if the template has no
        /// element of that name; every method that writes to it checks for null first.
        /// </summary>
        private Image ImageContainer;

        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(HeaderedImageControl), new PropertyMetadata(null, OnImageSourcePropertyChanged));

        public ImageSource ImageSource
        {
            get { return GetValue(ImageSourceProperty) as ImageSource; }
            set { SetValue(ImageSourceProperty, value); }
        }

        private static void OnImageSourcePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var value = e.NewValue as ImageSource;
            var thisObj = dependencyObject as HeaderedImageControl;
            if (thisObj.ImageContainer != null)
            {
                thisObj.ImageContainer.Source = value;
            }
        }

        /// <summary>
        /// Defaults to NaN, which Silverlight treats as auto size, so the Image takes its size from
        /// its source until a width is set; ImageHeight uses the same default.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty =
              DependencyProperty.Register("ImageWidth", typeof(double), typeof(HeaderedImageControl),
              new PropertyMetadata(double.NaN, OnImageWidthPropertyChanged));

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        private static void OnImageWidthPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var newValue = (double)e.NewValue;
            var thisObj = dependencyObject as HeaderedImageControl;
            if (thisObj.ImageContainer != null)
            {
                thisObj.ImageContainer.Width = newValue;
            }
        }

        public static readonly DependencyProperty ImageHeightProperty =
              DependencyProperty.Register("ImageHeight", typeof(double), typeof(HeaderedImageControl),
              new PropertyMetadata(double.NaN, OnImageHeightPropertyChanged));

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        private static void OnImageHeightPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var thisObj = dependencyObject as HeaderedImageControl;
            if (thisObj.ImageContainer != null)
            {
                var numToSet = (double)e.NewValue;
                thisObj.ImageContainer.Height = numToSet;
            }
        }

        #endregion

        #region OnApplyTemplate
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.ImageContainer = (Image)GetTemplateChild("PART_Image");
            if (this.ImageContainer != null)
            {
                this.ImageContainer.Source = this.ImageSource;
            }

            // Copies the current ImageHeight and ImageWidth, which are NaN if never set, because
            // any changes made before the template existed were skipped by the change callbacks.
            InvalidateHeightOnImage();
            InvalidateWidthOnImage();


        }

        private void InvalidateHeightOnImage()
        {
            if (ImageContainer == null)
                return;
            this.ImageContainer.Height = this.ImageHeight;
        }
        private void InvalidateWidthOnImage()
        {
            if (ImageContainer == null)
                return;
            this.ImageContainer.Width = this.ImageWidth;
        }

        #endregion
    }
}
