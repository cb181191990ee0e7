/*
 * Hosts an editable card face: a canvas of assets shown inside a templated, scaled display, with
 * selection, moving and resizing handled by a DesignerController, and a rendered thumbnail raised
 * through ThumbnailChanged whenever the face may have changed. Assets reach the display either
 * through the Canvas property, whose children are handed to the controller, or through Add, which
 * also attaches one-shot load, media and image-state handlers. Selection flows both ways: a
 * controller selection sets SelectedElement, and that property's callback pushes the value back to
 * the controller and moves a ContentChanged hook to the newly selected RichTextBox, which turns
 * "<br>" markers into separate paragraphs. Almost every change schedules BuildThumbnail through
 * Dispatcher.BeginInvoke, so rendering happens after the current event finishes. OnApplyTemplate
 * must have run before BuildThumbnail or CanvasSize is used, because both read the template
 * canvas.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Windows.Data;
using VideoPlayer;

namespace USHistoryFlashcards
{
    public class CardFaceDesigner : Control
    {
        /// <summary>
        /// Template parts found by name in OnApplyTemplate; they stay null until then.
        /// </summary>
        Viewbox viewbox;
        Canvas CanvasDisplay;
        Canvas CanvasBackground;
        /// <summary>
        /// Created in the constructor, so it exists before the template, but it gets its background
        /// canvas and viewbox only in OnApplyTemplate.
        /// </summary>
        DesignerController BorderController;

        /// <summary>
        /// Raised by BuildThumbnail with the rendered image; with no subscriber the render is
        /// skipped entirely.
        /// </summary>
        public event OnThumbnailChanged ThumbnailChanged;
        public delegate void OnThumbnailChanged(ImageSource imgSrc);

        /// <summary>
        /// Raised with the new element, which is null when the selection is cleared.
        /// </summary>
        public event OnSelectedElementChangedDelegate SelectedElementChanged;
        public delegate void OnSelectedElementChangedDelegate(FrameworkElement elem);

        public CardFaceDesigner()
        {
            DefaultStyleKey = typeof(CardFaceDesigner);

            // The controller draws the selection box; a click on an asset selects it here, and a
            // move or resize re-renders the thumbnail.
            BorderController = new DesignerController();
            BorderController.SelectedElementChanged += new DesignerController.OnSelectedElementChanged(controlBorder_DesignerSelected);
            BorderController.SelectedObjectDragged += new DesignerController.OnSelectedObjectDragged(UpdateThumbnail);

            // A resize of the control changes the rendered display, so the thumbnail is rebuilt
            // once layout settles.
            SizeChanged += new SizeChangedEventHandler(CardFaceDesigner_SizeChanged);
        }

        #region Dependency Properties

        public bool IsCardFront
        {
            get
            {
                return (bool)GetValue(IsCardFrontProperty);
            }
            set
            {
                SetValue(IsCardFrontProperty, value);
            }
        }
        /// <summary>
        /// Defaults to false, and the change callback does nothing, so the back-face background is
        /// used unless this is set before the template is applied.
        /// </summary>
        public static readonly DependencyProperty IsCardFrontProperty =
            DependencyProperty.Register("IsCardFront", typeof(bool), typeof(CardFaceDesigner), new PropertyMetadata(false,
                delegate(DependencyObject d, DependencyPropertyChangedEventArgs e) { }));

        public FrameworkElement SelectedElement
        {
            get { return GetValue(SelectedElementProperty) as FrameworkElement; }
            set { SetValue(SelectedElementProperty, value); }
        }
        public static readonly DependencyProperty SelectedElementProperty =
            DependencyProperty.Register("SelectedElement", typeof(FrameworkElement), typeof(CardFaceDesigner),
                new PropertyMetadata(null, delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
                {
                    // Runs only when the value actually changes, so assigning the same element
                    // again neither notifies the controller nor raises SelectedElementChanged.
                    if (d is CardFaceDesigner)
                    {
                        (d as CardFaceDesigner).BorderController.SelectedElement = e.NewValue as FrameworkElement;
                        (d as CardFaceDesigner).SelectedElement_Changed(e.OldValue as FrameworkElement, e.NewValue as FrameworkElement);
                    }
                })
            );

        /// <summary>
        /// Only the selected RichTextBox has the splitting handler attached, and it is detached
        /// when the selection moves on. Removing with a new delegate instance works because
        /// delegates compare equal by target and method.
        /// </summary>
        void SelectedElement_Changed(FrameworkElement oldElement, FrameworkElement newElement)
        {
            if (SelectedElementChanged != null)
            {
                SelectedElementChanged(newElement);
            }

            if (oldElement is RichTextBox)
            {
                (oldElement as RichTextBox).ContentChanged -= new ContentChangedEventHandler(CardFaceDesigner_ContentChanged);
            }

            if (newElement is RichTextBox)
            {
                (newElement as RichTextBox).ContentChanged += new ContentChangedEventHandler(CardFaceDesigner_ContentChanged);
            }
        }

        /// <summary>
        /// Each "&lt;br&gt;" or "&lt;BR&gt;" becomes its own line between newlines, so
        /// "a&lt;br&gt;b" splits into "a", "&lt;br&gt;", "b"; the marker itself is kept as a
        /// separate entry, and a marker at either end yields an empty entry. A marker that already
        /// stands alone is one entry, so a later edit does not split it again.
        /// </summary>
        static string[] SplitRunOn(string str)
        {
            // The check on the whole string keeps an already separated marker from being wrapped
            // in newlines again. Only the exact lower-case and upper-case forms are matched, and
            // both become "<br>". For example, "x<BR>" becomes "x\n<br>\n" and splits into "x",
            // "<br>" and "".
            if (str == "<br>")
                return new string[] { str };
            str = str.Replace("<br>", "\n<br>\n");
            str = str.Replace("<BR>", "\n<br>\n");
            return str.Split(new char[] { '\n' });
        }

        private void SplitParagraphs(RichTextBox rtb)
        {
            // Paragraphs that need splitting are collected first and changed afterwards, because
            // rtb.Blocks cannot be modified while it is being enumerated.
            Dictionary<Block, string[]> paragraphLines = new Dictionary<Block, string[]>();

            foreach (Block p in rtb.Blocks)
            {
                if (p is Paragraph)
                {
                    foreach (var ri in (p as Paragraph).Inlines)
                    {
                        // Only Runs hold text to split; a line break or other inline is passed
                        // over.
                        Run r = ri as Run;
                        if (r == null)
                            continue;
                        string[] lines = SplitRunOn(r.Text);
                        // The loop stops at the first Run that splits, so each paragraph is added
                        // to the dictionary at most once and Add never meets a duplicate key.
                        if (lines.Length > 1)
                        {
                            paragraphLines.Add(p, lines);
                            break;
                        }
                    }
                }
            }

            // Insert all paragraphs
            foreach (var block in paragraphLines.Keys)
            {
                int index;
                // Pre-incrementing inserts each line after the previous one. For a paragraph at
                // index 2 with lines "a", "<br>" and "b", the new paragraphs go to indices 3, 4
                // and 5, and after the original is removed they sit at 2, 3 and 4.
                index = rtb.Blocks.IndexOf(block);
                foreach (var line in paragraphLines[block])
                {
                    Paragraph paragraph = new Paragraph();
                    Run run = new Run();
                    // Each new paragraph holds a single plain Run with only the text, so none of
                    // the original paragraph's formatting is copied.
                    run.Text = line;
                    paragraph.Inlines.Add(run);
                    rtb.Blocks.Insert(++index, paragraph);
                }

                // Remove old paragraph
                rtb.Blocks.Remove(block);
            }
        }

        void CardFaceDesigner_ContentChanged(object sender, ContentChangedEventArgs e)
        {
            RichTextBox rtb = sender as RichTextBox;
            if (rtb != null)
            {
                // Detached while the blocks are rewritten so that these edits do not re-enter this
                // handler. It is reattached afterwards.
                rtb.ContentChanged -= new ContentChangedEventHandler(CardFaceDesigner_ContentChanged);

                SplitParagraphs(rtb);
                rtb.ContentChanged += new ContentChangedEventHandler(CardFaceDesigner_ContentChanged);
            }

            // Scheduled even when the sender is not a RichTextBox, so any content change still
            // refreshes the thumbnail.
            Dispatcher.BeginInvoke(() =>
            {
                BuildThumbnail();
            }
            );
        }

        void CardFaceDesigner_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                BuildThumbnail();
            }
            );
        }

        public Canvas Canvas
        {
            get { return GetValue(CanvasProperty) as Canvas; }
            set { SetValue(CanvasProperty, value); }
        }
        public static readonly DependencyProperty CanvasProperty =
            DependencyProperty.Register("Canvas", typeof(Canvas), typeof(CardFaceDesigner),
                new PropertyMetadata(null, delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
                {
                    // Clearing the selection first also clears the controller's selection through
                    // the SelectedElement callback, before the old canvas leaves the display.
                    if (d is CardFaceDesigner)
                    {
                        Canvas canvas;

                        (d as CardFaceDesigner).SelectedElement = null;
                        // Before the template is applied CanvasDisplay is null and nothing is
                        // shown here; OnApplyTemplate adds the canvas and its children later.
                        if (null != (d as CardFaceDesigner).CanvasDisplay)
                        {
                            (d as CardFaceDesigner).CanvasDisplay.Children.Clear();
                            if (null != (canvas = e.NewValue as Canvas))
                            {
                                (d as CardFaceDesigner).CanvasDisplay.Children.Add(canvas);
                                // CardFaceDesigner add all children to controller.
                                foreach (FrameworkElement elem in canvas.Children)
                                {
                                    (d as CardFaceDesigner).BorderController.Add(elem);
                                }
                            }
                        }
                    }
                })
            );
                  
        /// <summary>
        /// Reads the template canvas directly, so it throws if the template has not been applied
        /// yet.
        /// </summary>
        public Size CanvasSize
        {
            get
            {
                return new Size(this.CanvasDisplay.Width, this.CanvasDisplay.Height);
            }
        }

        public void UpdateSelectedElement()
        {
            BorderController.UpdateSelectedElement();
        }

        #endregion

        /// <summary>
        /// Canvas must already be set. The Loaded handler is attached before the element joins the
        /// tree so that the event is not missed. The thumbnail is queued now and again when
        /// loading, media or image state completes.
        /// </summary>
        public void Add(FrameworkElement elem)
        {
            // Update the thumbnail once the element is loaded
            elem.Loaded += new RoutedEventHandler(CardFaceDesigner_Loaded);

            VideoPlayer.Page page = elem as VideoPlayer.Page;
            if (page != null)
            {
                // Each media handler removes only itself when it fires, so after MediaOpened the
                // MediaFailed handler stays attached, and the reverse.
                page.MediaOpened += new RoutedEventHandler(Page_MediaOpened);
                page.MediaFailed += new EventHandler<ExceptionRoutedEventArgs>(Page_MediaFailed);
            }

            ImageAsset imgAsset = elem as ImageAsset;
            if (imgAsset != null)
            {
                imgAsset.StateChanged += new EventHandler(ImageAsset_StateChanged);
            }

            // Add as a child to this control
            Canvas.Children.Add(elem);

            // Add this child item to the tracker
            BorderController.Add(elem);

            Dispatcher.BeginInvoke(() =>
            {
                BuildThumbnail();
            }
            );
        }

        /// <summary>
        /// One-shot: the asset is fitted to the current canvas size on the dispatcher, then the
        /// thumbnail is rebuilt with the new size.
        /// </summary>
        void ImageAsset_StateChanged(object sender, EventArgs e)
        {
            // Make sure the control is the correct size
            ImageAsset imgAsset = sender as ImageAsset;
            imgAsset.StateChanged -= new EventHandler(ImageAsset_StateChanged);
            Dispatcher.BeginInvoke(() =>
                {
                    imgAsset.FitToSize(CanvasSize);
                    BuildThumbnail();
                }
            );
        }

        void Page_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // Unregister events
            (sender as VideoPlayer.Page).MediaFailed -= new EventHandler<ExceptionRoutedEventArgs>(Page_MediaFailed);

            // Update thumbnails
            Dispatcher.BeginInvoke(() =>
            {
                BuildThumbnail();
            }
            );
        }

        void Page_MediaOpened(object sender, RoutedEventArgs e)
        {
            // Unregister events
            (sender as VideoPlayer.Page).MediaOpened -= new RoutedEventHandler(Page_MediaOpened);

            // Update thumbnails
            Dispatcher.BeginInvoke(() =>
            {
                BuildThumbnail();
            }
            );
        }

        /// <summary>
        /// Clearing the selection first removes the controller's selection box and any RichTextBox
        /// hook before the element leaves the canvas.
        /// </summary>
        public void RemoveElement(FrameworkElement elem)
        {
            // Make sure the deleted element is properly deselected and unselected
            SelectedElement = null;
            Canvas.Children.Remove(elem);

            Dispatcher.BeginInvoke(() =>
            {
                BuildThumbnail();
            }
            );
        }

        /// <summary>
        /// A single handler is shared by every added element and unhooks itself from whichever
        /// element raised it.
        /// </summary>
        void CardFaceDesigner_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).Loaded -= new RoutedEventHandler(CardFaceDesigner_Loaded);

            // Make sure the Thumbnail has all visual elements loaded before updating
            Dispatcher.BeginInvoke(() =>
            {
                BuildThumbnail();
            }
            );
        }

        public override void OnApplyTemplate()
        {
            // A missing part leaves its field null, and the calls below would then fail.
            viewbox = GetTemplateChild("ScaleViewBox") as Viewbox;
            CanvasBackground = GetTemplateChild("ScalingCanvasBackground") as Canvas;
            CanvasDisplay = GetTemplateChild("ScalingCanvasDisplay") as Canvas;

            BorderController.SetCanvas(CanvasBackground, viewbox);
            MouseLeftButtonDown += new MouseButtonEventHandler(CardFaceDesigner_MouseLeftButtonDown);

            // If Canvas was set before the template, its callback skipped the display, so the
            // canvas and its children are added to the display and the controller here.
            if (null != Canvas)
            {
                CanvasDisplay.Children.Add(Canvas);
                foreach (FrameworkElement elem in Canvas.Children)
                {
                    BorderController.Add(elem);
                }
            }

            Binding bkgrndBinding = new Binding();
            bkgrndBinding.Source = Settings.Instance;
            // IsCardFront is read only once here, so changing it later does not rebind the
            // background.
            bkgrndBinding.Path = new PropertyPath(IsCardFront == true ? "CardFrontBackground" : "CardBackBackground");

            CanvasDisplay.SetBinding(Panel.BackgroundProperty, bkgrndBinding);
        }

        void CardFaceDesigner_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking on the card design surface clears the selection.
            SelectedElement = null;
        }

        /// <summary>
        /// UpdateLayout forces measure and arrange so the render reflects current positions and
        /// sizes. Calling this before OnApplyTemplate fails because CanvasDisplay is null.
        /// </summary>
        public void BuildThumbnail()
        {
            CanvasDisplay.UpdateLayout();
            if (ThumbnailChanged != null)
            {
                ThumbnailChanged(CardThumbnail.RenderThumbnail(CanvasDisplay));
            }
        }

        private void controlBorder_DesignerSelected(FrameworkElement elem)
        {
            SelectedElement = elem;
        }

        /// <summary>
        /// Takes no arguments to match the controller's drag notification, and defers the rebuild
        /// so that it follows the move or resize.
        /// </summary>
        private void UpdateThumbnail()
        {
            Dispatcher.BeginInvoke(() =>
            {
                BuildThumbnail();
            }
            );
        }

        /// <summary>
        /// Same deferred rebuild, shaped as a general EventHandler so that it can serve any change
        /// event.
        /// </summary>
        private void CardFaceDesigner_Changed(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                BuildThumbnail();
            }
            );
        }
    }
}
