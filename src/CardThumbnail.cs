using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace USHistoryFlashcards
{
    /// <summary>
    /// Shows a CardFace as a fixed-size rendered image. The face's canvas is laid out off-screen in
    /// the app's thumbnail staging area and removed again when this control unloads.
    /// </summary>
    public class CardThumbnail : ContentControl
    {
        public static readonly DependencyProperty CardFaceProperty =
            DependencyProperty.Register("CardFace", typeof(CardFace), typeof(CardThumbnail),
                                        new PropertyMetadata(null, OnCardFacePropertyChanged));
        public CardFace CardFace
        {
            get { return GetValue(CardFaceProperty) as CardFace; }
            set { SetValue(CardFaceProperty, value); }
        }

        public CardThumbnail()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        //******************
        //*    STARTUP     *
        //******************

        //+----------------------------------------------------------------------------------------------------
        //|
        //|  Name:  OnLoaded()
        //|
        //|  Desc:  Called when this control is loaded.  Rebuilds our thumbnail.
        //|
        //+----------------------------------------------------------------------------------------------------
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Each load restages the canvas, because Unloaded removed it from the staging area.
            RebuildThumbnail();
        }


        //+----------------------------------------------------------------------------------------------------
        //|
        //|  Name:  OnUnloaded()
        //|
        //|  Desc:  Called when this control is unloaded.  Removes our thumbnail staging area.
        //|
        //+----------------------------------------------------------------------------------------------------
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            RemoveThumbnailStagingArea();
        }


        //+----------------------------------------------------------------------------------------------------
        //|
        //|  Name:  OnCardFacePropertyChanged()
        //|
        //|  Desc:  Called whenever the card face assigned to us changes.  We react to this notification to render
        //|         the new thumbnail.
        //|
        //+----------------------------------------------------------------------------------------------------
        private static void OnCardFacePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs ea)
        {
            CardThumbnail cardThumbnail = obj as CardThumbnail;
            cardThumbnail.OnCardFaceChanged();
        }


        //+----------------------------------------------------------------------------------------------------
        //|
        //|  Name:  OnCardFaceChanged()
        //|
        //|  Desc:  This handler is called whenever the card face changes, and rebuilds our thumbnail.
        //|
        //+----------------------------------------------------------------------------------------------------
        private void OnCardFaceChanged()
        {
            RebuildThumbnail();
        }

        //******************
        //* THUMBNAIL CODE *
        //******************
        #region Thumbnail code

        //+----------------------------------------------------------------------------------------------------
        //|
        //|  Name:  BuildUI()
        //|
        //|  Desc:  This method re-creates our visual tree: a background border holding the thumbnail image.
        //|
        //+----------------------------------------------------------------------------------------------------
        private void BuildUI()
        {
            Border backgroundBorder = new Border();

            Binding borderBinding = new Binding();
            borderBinding.Source = Settings.Instance;
            // The front and back of a card use different themed brushes. Binding to
            // Settings.Instance lets a theme change restyle the thumbnail without a rebuild.
            borderBinding.Path = new PropertyPath(CardFace.IsFront ? "CardFrontBackground" : "CardBackBackground");
            backgroundBorder.SetBinding(Border.BackgroundProperty, borderBinding);

            Image image = new Image();
            Binding imageBinding = new Binding();
            imageBinding.Source = CardFace;
            imageBinding.Path = new PropertyPath("Thumbnail");
            image.SetBinding(Image.SourceProperty, imageBinding);

            backgroundBorder.Child = image;
            this.Content = backgroundBorder;
        }


        //+----------------------------------------------------------------------------------------------------
        //|
        //|  Name:  RebuildThumbnail()
        //|
        //|  Desc:  Removes any previous staging area, shows a blank thumbnail, re-creates our visual tree and
        //|         adds the card face canvas to the thumbnail staging area so it can be rendered once loaded.
        //|
        //+----------------------------------------------------------------------------------------------------
        Canvas thumbnailsCanvas;
        /// <summary>
        /// A null CardFace clears the content and stages nothing. It runs on every Loaded and every
        /// CardFace change, so each call replaces any canvas that is already staged.
        /// </summary>
        private void RebuildThumbnail()
        {
            // This must run before thumbnailsCanvas is reassigned, or the previous canvas stays
            // staged with its Loaded handler still attached.
            RemoveThumbnailStagingArea();
            if (CardFace == null)
            {
                Content = null;
                return;
            }
            // Until the staged canvas loads, the binding shows this transparent image rather than
            // an outdated thumbnail.
            CardFace.Thumbnail = CreateBlankThumbnail();
            BuildUI();

            thumbnailsCanvas = CardFace.GetCanvas();

            // Watch for a Loaded event to know when we should render our card.
            thumbnailsCanvas.Loaded += CardThumbnail_Loaded;

            // Putting the canvas into the live staging area gives it layout and raises its Loaded
            // event, which is what eventually triggers the render.
            App.Instance.MainContent.ThumbnailStagingArea.Children.Add(thumbnailsCanvas);
        }


        //+----------------------------------------------------------------------------------------------------
        //|
        //|  Name:  RemoveThumbnailStagingArea()
        //|
        //|  Desc:  Counterpart to the staging done in RebuildThumbnail().  Removes our canvas from the staging area.
        //|
        //+----------------------------------------------------------------------------------------------------
        private void RemoveThumbnailStagingArea()
        {
            if (thumbnailsCanvas != null)
            {
                thumbnailsCanvas.Loaded -= CardThumbnail_Loaded;
                App.Instance.MainContent.ThumbnailStagingArea.Children.Remove(thumbnailsCanvas);
                // Clearing the field makes a second call, such as Unloaded followed by a rebuild,
                // a no-op.
                thumbnailsCanvas = null;
            }
        }


        //+----------------------------------------------------------------------------------------------------
        //|
        //|  Name:  CardThumbnail_Loaded()
        //|
        //|  Desc:  This handler is called when our staged card face canvas gets the 'Loaded' event.
        //|
        //+----------------------------------------------------------------------------------------------------
        private void CardThumbnail_Loaded(object sender, RoutedEventArgs e)
        {
            // Disconnect from the event
            Canvas loadedCanvas = sender as Canvas;
            loadedCanvas.Loaded -= CardThumbnail_Loaded;
            // A canvas from an earlier rebuild that is no longer current is ignored, so it can't
            // overwrite the newer thumbnail.
            if (loadedCanvas != thumbnailsCanvas)
            {
                return;
            }

            // Images on the canvas may still be loading; watch each one so we can re-render
            // the thumbnail when its state changes.
            foreach (UIElement element in loadedCanvas.Children)
            {
                ImageAsset imageAsset = element as ImageAsset;
                if (imageAsset != null)
                {
                    // Hook the image assets before rendering, so a state change during or after
                    // this first render still causes a re-render.
                    imageAsset.StateChanged += ImageAsset_StateChanged;
                }
            }

            // Render a thumbnail

            loadedCanvas.UpdateLayout();
            CardFace.Thumbnail = RenderThumbnail(loadedCanvas);
            // The Image binding is rebuilt so the newly assigned Thumbnail object is shown.
            BuildUI();
        }

        //+----------------------------------------------------------------------------------------------------
        //|
        //|  Name:  ImageAsset_StateChanged()
        //|
        //|  Desc:  Called when any of the ImageAssets we're tracking changes state.
        //|
        //+----------------------------------------------------------------------------------------------------
        private void ImageAsset_StateChanged(object sender, EventArgs e)
        {
            // Always remove our event handler from the sender to prevent continuous triggering.
            ImageAsset imageAsset = sender as ImageAsset;
            // Removing the handler first means each asset triggers at most one re-render, even
            // when this returns early below.
            imageAsset.StateChanged -= ImageAsset_StateChanged;


            // Find the parent Canvas of the image.  Only re-render if it is our current canvas.
            Canvas parentCanvas = imageAsset.Parent as Canvas;

            // Assets left on a canvas that has since been replaced, or no longer sitting on a
            // Canvas, return here without rendering.
            if (parentCanvas != thumbnailsCanvas) return;

            parentCanvas.UpdateLayout();
            CardFace.Thumbnail = RenderThumbnail(parentCanvas);
            BuildUI();
        }


        //+----------------------------------------------------------------------------------------------------
        //|  
        //|  RenderThumbnail (static)
        //|  
        //|  Desc:  Renders a thumbnail image from the specified UI element.  
        //|  
        //+----------------------------------------------------------------------------------------------------
        public static ImageSource RenderThumbnail(Canvas canvas)
        {
            double cxThumbnail = 165;
            // 13:10 aspect ratio at 165 pixels wide: 165 * 10 / 13 = 126.92, which the int casts
            // later truncate to 126.
            double cyThumbnail = (cxThumbnail * 10) / 13;

            return RenderThumbnail(canvas, cxThumbnail, cyThumbnail);
        }

        //+----------------------------------------------------------------------------------------------------
        //|  
        //|  RenderThumbnail (static)
        //|  
        //|  Desc:  Renders a thumbnail image from the specified UI element.  
        //|  
        //+----------------------------------------------------------------------------------------------------
        public static ImageSource RenderThumbnail(Canvas canvas, double cx, double cy)
        {
            // Truncates cx and cy, so 165 x 126.92 gives a 165 x 126 bitmap.
            WriteableBitmap renderedCard = new WriteableBitmap((int)cx, (int)cy);

            ScaleTransform scale = new ScaleTransform();
            // Maps the canvas's own Width and Height onto the bitmap, so the canvas needs explicit
            // numeric sizes; otherwise the scale is not a usable number.
            scale.ScaleX = cx / canvas.Width;
            scale.ScaleY = cy / canvas.Height;

            renderedCard.Render(canvas, scale);
            renderedCard.Invalidate();

            WriteableBitmap thumbnail = new WriteableBitmap((int)cx, (int)cy);
            // Both bitmaps are built from the same (int)cx by (int)cy size, so their Pixels arrays
            // have equal length and the index stays in range for both.
            for (int i = 0; i < thumbnail.Pixels.Length; i++)
            {
                thumbnail.Pixels[i] = renderedCard.Pixels[i];
            }
            thumbnail.Invalidate();

            return thumbnail;
        }


        //+----------------------------------------------------------------------------------------------------
        //|
        //|  CreateBlankThumbnail (static)
        //|
        //|  Desc:  Creates a blank (transparent) thumbnail image suitable for returning as the not-yet-loaded 
        //|         value to a thumbnail binding.
        //|
        //+----------------------------------------------------------------------------------------------------
        public static ImageSource CreateBlankThumbnail()
        {
            // Same 165 x 126 size as RenderThumbnail(Canvas), so the blank and rendered thumbnails
            // swap in without a size change.
            double cxThumbnail = 165;
            double cyThumbnail = (cxThumbnail * 10) / 13;

            WriteableBitmap newBitmap = new WriteableBitmap((int)cxThumbnail, (int)cyThumbnail);

            return newBitmap;
        }

        #endregion
    }
}
