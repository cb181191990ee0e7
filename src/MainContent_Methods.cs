/*
 * Supplies the editor's content and drag helpers: importing images, media and text boxes into a
 * face designer, keeping the font toolbar in step with the selected rich text box, recording face
 * thumbnails, and reordering thumbnails by drag and drop. Imported files are copied to storage
 * under a new GUID name and then added through AddToDesignerAndSelect, which selects the new
 * element and marks the selected card dirty. Drag reordering is split across four handlers:
 * OnDragQuery starts the drag, OnDropQuery picks before or after the hovered item, OnDropInfo
 * draws the cue and inserts the item, and OnDragInfo removes it from its source list. Because
 * these edits go through the bound collection, its change handler carries them into the loaded
 * card set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Telerik.Windows.Controls.DragDrop;

namespace USHistoryFlashcards
{
    partial class MainContent : UserControl
    {
        /// <summary>
        /// Imports every dropped image or media file into the designer it was dropped on.
        /// </summary>
        void Designer_FilesDropped(CardFaceDesigner designer, DragEventArgs e)
        {
            FileInfo[] files;
            // The drop data is read as a FileInfo array; files whose extension matches neither
            // list are ignored.
            files = (FileInfo[])e.Data.GetData(DataFormats.FileDrop);
            foreach (FileInfo file in files)
            {
                if (IsImageFile(file.Extension))
                {
                    // ImportImage reads the stream through Storage.ImportFile; it is disposed once
                    // that returns.
                    using (var s = file.OpenRead())
                        ImportImage(s, designer);
                }
                else
                {
                    if (IsMediaFile(file.Extension))
                    {
                        using (var s = file.OpenRead())
                            ImportMedia(s, designer);
                    }
                }
            }
        }

        bool IsMediaFile(string extension)
        {
            // Extensions carry the leading dot and compare case-insensitively, so ".MP3" matches;
            // only these three types count as media.
            return extension.Equals(".mp3", StringComparison.InvariantCultureIgnoreCase) ||
                extension.Equals(".mp4", StringComparison.InvariantCultureIgnoreCase) ||
                extension.Equals(".wmv", StringComparison.InvariantCultureIgnoreCase);

        }

        bool IsImageFile(string extension)
        {
            // Only .png, .gif and .jpg count as images, so a ".jpeg" file is neither image nor
            // media and is skipped.
            return extension.Equals(".png", StringComparison.InvariantCultureIgnoreCase) ||
                extension.Equals(".gif", StringComparison.InvariantCultureIgnoreCase) ||
                extension.Equals(".jpg", StringComparison.InvariantCultureIgnoreCase);
        }

        void UpdateFrontThumbnail(ImageSource image)
        {
            UpdateThumbnail(image, true);
        }

        void UpdateBackThumbnail(ImageSource image)
        {
            UpdateThumbnail(image, false);
        }

        void UpdateThumbnail(ImageSource image, bool isFront)
        {
            // Called when a designer redraws its thumbnail. It does nothing if no card is
            // selected; otherwise it stores the image on that card's front or back face and marks
            // both the face and the card dirty so they are saved.
            if (ThumbnailList.ListBoxCardThumbnails.SelectedItem != null)
            {
                CardFace face;

                if (isFront)
                {
                    face = ThumbnailList.SelectedCard.FrontFace;
                }
                else
                {
                    face = ThumbnailList.SelectedCard.BackFace;
                }

                face.Thumbnail = image;
                face.IsDirty = true;
                ThumbnailList.SelectedCard.IsDirty = true;
            }
        }

        void DesignerFront_SelectedElementChanged(FrameworkElement element)
        {
            UpdateDesigner(DesignerFront, element);
        }

        void DesignerBack_SelectedElementChanged(FrameworkElement element)
        {
            UpdateDesigner(DesignerBack, element);
        }

        /// <summary>
        /// Assign the selected designer.
        /// </summary>
        void UpdateDesigner(CardFaceDesigner newDesigner, FrameworkElement selectedElement)
        {
            // The designer must be set first, because SetPropertiesGroupContext reads
            // selectedDesigner.SelectedElement.
            UpdateSelectedDesigner(newDesigner);
            SetPropertiesGroupContext();

            RibbonGroupInsert.OnSelectedElementChanged(selectedElement);
            RibbonGroupAsset.OnDesignerSelectedElement(newDesigner, selectedElement);
        }

        /// <summary>
        /// Update the properties group based on a change in the selected element.
        /// </summary>
        void SetPropertiesGroupContext()
        {
            // Moves the SelectionChanged subscription from the previous rich text box to the new
            // one, so only the selected box drives the toolbar; the font group is shown only for a
            // rich text box.
            if (selectedRichTextBox != null)
            {
                selectedRichTextBox.SelectionChanged -= selectedRichTextBox_SelectionChanged;
            }

            selectedRichTextBox = selectedDesigner.SelectedElement as RichTextBox;

            if (selectedRichTextBox != null)
            {
                selectedRichTextBox.SelectionChanged += selectedRichTextBox_SelectionChanged;
                GroupFont.Visibility = Visibility.Visible;
            }
            else
            {
                GroupFont.Visibility = Visibility.Collapsed;
            }

            // Update the font settings if a textbox is selected.
            UpdatePropertySettings();
        }

        /// <summary>
        /// Update the controls that reveal info about the current text selection.
        /// </summary>
        void UpdatePropertySettings()
        {
            RichTextBox rtb = selectedRichTextBox;

            // Each toggle is checked only when the selection reports exactly that value; a value
            // of another type leaves it unchecked.
            if (rtb != null)
            {
                // FontWeightProperty
                btnBold.IsChecked = (rtb.Selection.GetPropertyValue(TextElement.FontWeightProperty) is FontWeight) && ((FontWeight)rtb.Selection.GetPropertyValue(TextElement.FontWeightProperty) == FontWeights.Bold);

                // FontStyleProperty
                btnItalic.IsChecked = (rtb.Selection.GetPropertyValue(TextElement.FontStyleProperty) is FontStyle) && ((FontStyle)rtb.Selection.GetPropertyValue(TextElement.FontStyleProperty) == FontStyles.Italic);

                // TextDecorationProperty
                btnUnderline.IsChecked = (rtb.Selection.GetPropertyValue(Inline.TextDecorationsProperty) is TextDecorationCollection) && ((TextDecorationCollection)rtb.Selection.GetPropertyValue(Inline.TextDecorationsProperty) == TextDecorations.Underline);

                // FontFamilyProperty
                FontFamily f = rtb.Selection.GetPropertyValue(TextElement.FontFamilyProperty) as FontFamily;
                if (f != null)
                {
                    var fonts = CBoxFonts.Items.Cast<ComboBoxItem>();
                    // A font that is not one of the combo box tags leaves the box as it was; a
                    // mixed selection returns a non-FontFamily value and skips this.
                    ComboBoxItem item = fonts.Where(i => (string)i.Tag == f.Source).FirstOrDefault();
                    if (item != null)
                        CBoxFonts.SelectedItem = item;
                }

                // FontSizeProperty
                double? fontSize = rtb.Selection.GetPropertyValue(TextElement.FontSizeProperty) as double?;
                if (fontSize.HasValue)
                {
                    // Selects the size entry equal to the selection's font size.
                    cmbFontSizes.SelectedItem = fontSize.Value;
                }

                // ForegroundProperty for Fonts
                SolidColorBrush colour = rtb.Selection.GetPropertyValue(TextElement.ForegroundProperty) as SolidColorBrush;
                if (colour != null)
                {
                    // The picker's handler is detached so that showing the current color does not
                    // apply it back to the selection.
                    ColorPicker.SelectedBrushChanged -= RBoxBrushPicker_SelectedBrushChanged;
                    ColorPicker.SelectedBrush = colour;
                    ColorPicker.SelectedBrushChanged += RBoxBrushPicker_SelectedBrushChanged;
                }
            }
            else
            {
                btnBold.IsChecked = false;
                btnItalic.IsChecked = false;
                btnUnderline.IsChecked = false;
            }
        }

        /// <summary>
        /// Adds an element to the currently selected designer (or to a different one) then selects it.
        /// </summary>
        void AddToDesignerAndSelect(FrameworkElement element, CardFaceDesigner designer = null)
        {
            // Without a designer argument the currently selected face is used, or the front face
            // when no face has been clicked yet.
            if (designer == null)
            {
                designer = selectedDesigner ?? DesignerFront;
            }

            // ThumbnailList.SelectedCard must be non-null when this runs, because the card is
            // marked dirty below.
            designer.Add(element);
            designer.SelectedElement = element;

            // Mark the selected card as changed so that it is saved later.
            ThumbnailList.SelectedCard.IsDirty = true;
        }

        /// <summary>
        /// Add a new text box to the selected designer.
        /// </summary>
        public void OnInsertTextBox()
        {
            // A 200 by 100 box with a transparent background and no visible border; RTBController
            // is built around it, and the reference is not kept here.
            RichTextBox textBox = new RichTextBox() { Width = 200, Height = 100, Background = new SolidColorBrush(Colors.Transparent), BorderBrush = new SolidColorBrush(Colors.LightGray), BorderThickness = new Thickness(0) };
            new RTBController(textBox);
            AddToDesignerAndSelect(textBox, null);
        }

        /// <summary>
        /// Load an image from a stream and insert it into a card face designer.
        /// </summary>
        public void ImportImage(Stream s, CardFaceDesigner designer = null)
        {
            ImageAsset image;
            // A new GUID names the stored copy, so each import gets a separate stored file.
            string fileName = System.Guid.NewGuid().ToString();

            // If the storage import fails, no image is added.
            if (Storage.ImportFile(s, fileName))
            {
                image = new ImageAsset(null, fileName)
                {
                    Width = 200,
                    Height = 120
                };

                AddToDesignerAndSelect(image, designer);
            }
        }

        /// <summary>
        /// Insert a web-based image into the selected cardface designer.
        /// </summary>
        public void ImportImageAsset(string url, CardFaceDesigner designer = null)
        {
            // The URL is stored in place of a file name, and nothing is copied into storage.
            ImageAsset image = new ImageAsset(url, null)
            {
                Width = 200,
                Height = 120,
            };

            AddToDesignerAndSelect(image, designer);
        }

        /// <summary>
        /// Load a media object from a stream, saving it to local storage, and insert it into a card face designer.
        /// </summary>
        void ImportMedia(Stream s, CardFaceDesigner designer = null)
        {
            string fileName = System.Guid.NewGuid().ToString();
            // The player is built before the copy, but it is only added to the designer if
            // Storage.ImportFile succeeds.
            var player = new MediaPlayer(fileName) { Width = 256, Height = 192 };

            if (Storage.ImportFile(s, fileName))
            {
                AddToDesignerAndSelect(player, designer);
            }
        }

        /// <summary>
        /// Find and import media.
        /// </summary>
        public void OnInsertMediaFromFile()
        {
            // The stream is disposed when this returns, after ImportMedia has used it.
            using (Stream s = BrowseForFile("Audio and Video Files (.mp3; .mp4; .wmv)|*.mp3;*.mp4;*.wmv"))
            {
                if (s != null)
                {
                    ImportMedia(s);
                }
            }
        }

        /// <summary>
        /// Find and import media.
        /// </summary>
        public void OnInsertMediaFromUrl()
        {
            PromptWindow pw = new PromptWindow();
            pw.Title = "Enter audio or video URL:";
            pw.Question = "Please enter the URL of the hosted media object.";

            pw.Closed += (sender, args) =>
            {
                string url = (sender as PromptWindow).Answer;
                Uri uri;
                // Blank, malformed or cancelled prompts add nothing.
                if ((sender as PromptWindow).DialogResult == true && !string.IsNullOrWhiteSpace(url)
                    && Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri))
                {
                    // A relative or absolute URL is accepted as typed; MediaPlayer reports one
                    // that is not an absolute http or https address.
                    AddToDesignerAndSelect(new MediaPlayer(uri) { Width = 256, Height = 192 });
                }
            };

            pw.Show();
        }

        /// <summary>
        /// Find and import an image.
        /// </summary>
        public void OnInsertImageFromFile()
        {
            using (Stream s = BrowseForFile("Image files (.png; .gif; .jpg)|*.png;*.gif;*.jpg"))
            {
                if (s != null)
                {
                    ImportImage(s);
                }
            }
        }

        /// <summary>
        /// Find and import an image using a URL.
        /// </summary>
        public void OnInsertImageFromUrl()
        {
            PromptWindow pw = new PromptWindow();
            pw.Title = "Enter image URL:";
            pw.Question = "Please enter the URL of the hosted image.";
            pw.Closed += (sender, args) =>
            {
                string url = (sender as PromptWindow).Answer;
                // Unlike the media prompt, the answer is not parsed as a URI here; any non-blank
                // answer is passed on.
                if ((sender as PromptWindow).DialogResult == true && !string.IsNullOrWhiteSpace(url))
                {
                    ImportImageAsset(url);
                }
            };

            pw.Show();
        }

        void SetTextFontSize(double size)
        {
            if (selectedDesigner != null)
            {
                RichTextBox rtb = selectedDesigner.SelectedElement as RichTextBox;
                if (rtb != null)
                {
                    rtb.Selection.ApplyPropertyValue(TextElement.FontSizeProperty, size);
                    rtb.Focus();
                }
            }
        }

        void SetTextFont(FontFamily font)
        {
            if (selectedDesigner != null)
            {
                RichTextBox rtb = selectedDesigner.SelectedElement as RichTextBox;
                if (rtb != null)
                {
                    rtb.Selection.ApplyPropertyValue(TextElement.FontFamilyProperty, font);
                    rtb.Focus();
                }
            }
        }

        /// <summary>
        /// Opens a single-file picker and returns an open read stream, or null when the user
        /// cancels; the caller owns the stream and disposes it.
        /// </summary>
        public static System.IO.FileStream BrowseForFile(string filter)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = filter;
            ofd.Multiselect = false;
            if (ofd.ShowDialog() == true)
            {
                return ofd.File.OpenRead();
            }
            else
            {
                return null;
            }
        }

        void SetFrontClip(Size size)
        {
            // Clips the face to its pane's current size, starting at the top-left corner; the back
            // face is clipped the same way.
            FrontClipRect.Rect = new Rect(0, 0, size.Width, size.Height);
        }

        void SetBackClip(Size size)
        {
            BackClipRect.Rect = new Rect(0, 0, size.Width, size.Height);
        }

        /// <summary>
        /// Starts dragging an item and builds the drag cue for it.
        /// </summary>
        void OnDragQuery(object sender, DragDropQueryEventArgs e)
        {
            // Only a ContentControl source in the DragQuery stage gets a cue and a payload; the
            // cue renders the item's data with the source's own template. The query is answered
            // true at every stage.
            ContentControl sourceControl = e.Options.Source as ContentControl;

            if (e.Options.Status == DragStatus.DragQuery && sourceControl != null)
            {
                FrameworkElement source = e.Options.Source;

                DragVisualCue cue = RadDragAndDropManager.GenerateVisualCue(source);
                cue.HorizontalAlignment = HorizontalAlignment.Left;
                cue.Content = source.DataContext;
                cue.ContentTemplate = sourceControl.ContentTemplate;

                e.Options.DragCue = cue;
                e.Options.Payload = new DragDropOperation() { Payload = source.DataContext };
            }

            e.QueryResult = true;
            e.Handled = true;
        }

        /// <summary>
        /// Removes the dragged item from its source list once the drag is complete.
        /// </summary>
        void OnDragInfo(object sender, DragDropEventArgs e)
        {
            // On completion, the payload is removed from the source list's items source. For the
            // thumbnail list that is observableCardSet, whose handler removes the card from
            // loadedCardSet, and OnDropInfo inserts it again.
            if (e.Options.Status == DragStatus.DragComplete)
            {
                ItemsControl itemsControl = ControlExtensions.FindItemsControlParent(e.Options.Source);
                IList itemsSource = itemsControl.ItemsSource as IList;
                DragDropOperation operation = e.Options.Payload as DragDropOperation;
                itemsSource.Remove(operation.Payload);
            }
        }

        /// <summary>
        /// Decides whether the dragged item may be dropped on the destination and where.
        /// </summary>
        void OnDropQuery(object sender, DragDropQueryEventArgs e)
        {
            ListBoxItem destinationItem = e.Options.Destination as ListBoxItem;

            // Any list item is an acceptable target.
            if (e.Options.Status == DragStatus.DropDestinationQuery && destinationItem != null)
            {
                e.QueryResult = true;
                e.Handled = true;
            }

            FrameworkElement destination = e.Options.Destination;
            DragDropOperation operation = e.Options.Payload as DragDropOperation;

            if (e.Options.Status == DragStatus.DropDestinationQuery && destination is ListBoxItem && operation != null)
            {
                ControlExtensions.FindItemsControlParent(destination);

                // Hovering over the dragged item itself keeps the DropPosition from the last item
                // measured.
                if (e.Options.Source == e.Options.Destination)
                {
                    return;
                }

                Point destinationPosition = destination.TransformToVisual(null).Transform(new Point());
                Point dragPoint = e.Options.CurrentDragPoint;
                // The upper half of the item means before and the lower half means after. Example:
                // an item at Y 100 with height 40 and the pointer at Y 115 gives 15 < 20, so
                // Before; at Y 125, 25 is not below 20, so After.
                bool isBefore = dragPoint.Y - destinationPosition.Y < destination.ActualHeight / 2;

                operation.DropPosition = isBefore ? DropPosition.Before : DropPosition.After;
                e.QueryResult = true;
                e.Handled = true;
            }

            // Over the list's empty area a drop appends. It is refused when the list has no items
            // source, or when the dragged item is already last and would not move.
            if (e.Options.Status == DragStatus.DropDestinationQuery && destination is ListBox && operation != null)
            {
                ListBox listBox = destination as ListBox;

                if (listBox.ItemsSource != null)
                {
                    IEnumerable<object> items = listBox.ItemsSource.Cast<object>();

                    if (!items.Any() || items.Last() != operation.Payload)
                    {
                        e.QueryResult = true;
                        e.Handled = true;
                        return;
                    }
                }

                e.QueryResult = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Shows the drop cue while dragging and inserts the item when it is dropped.
        /// </summary>
        void OnDropInfo(object sender, DragDropEventArgs e)
        {
            FrameworkElement destination = e.Options.Destination;

            if (e.Options.Status == DragStatus.DropPossible && destination is ListBoxItem)
            {
                ListBox listBox = ControlExtensions.FindItemsControlParent(destination) as ListBox;
                // Switches the list to its DropOnItem state and places the template's DropCue at
                // the top or bottom edge of the hovered item, in the coordinates of the item's
                // parent.
                VisualStateManager.GoToState(listBox, "DropOnItem", false);

                FrameworkElement dropCue = (VisualTreeHelper.GetChild(listBox, 0) as FrameworkElement).FindName("DropCue") as FrameworkElement;
                DragDropOperation operation = e.Options.Payload as DragDropOperation;

                if (operation != null)
                {
                    UIElement parent = VisualTreeHelper.GetParent(destination) as UIElement;
                    Point position = destination.TransformToVisual(parent).Transform(new Point());
                    double offset = operation.DropPosition == DropPosition.Before ? position.Y : position.Y + destination.ActualHeight;

                    dropCue.RenderTransform = new TranslateTransform() { Y = offset };
                }

                e.Handled = true;
            }

            if (e.Options.Status == DragStatus.DropPossible && destination is ListBox)
            {
                ListBox listBox = destination as ListBox;
                // Below the items, the cue sits at the bottom edge of the items panel.
                VisualStateManager.GoToState(listBox, "DropBelowItems", false);

                FrameworkElement dropCue = (VisualTreeHelper.GetChild(listBox, 0) as FrameworkElement).FindName("DropCue") as FrameworkElement;
                FrameworkElement itemsPresenter = ControlExtensions.GetTemplateChild<FrameworkElement>(listBox, "ItemsPresenter");
                Panel itemsPanel = VisualTreeHelper.GetChild(itemsPresenter, 0) as Panel;

                if (itemsPanel != null)
                {
                    dropCue.RenderTransform = new TranslateTransform() { Y = itemsPanel.ActualHeight };
                }
            }

            // Any finish hides the cue; when the destination is an item, its parent list is used.
            if (e.Options.Status == DragStatus.DropImpossible || e.Options.Status == DragStatus.DropCancel || e.Options.Status == DragStatus.DropComplete)
            {
                ListBox listBox = destination as ListBox;
                if (listBox == null)
                {
                    listBox = ControlExtensions.FindItemsControlParent(e.Options.Destination) as ListBox;
                }

                VisualStateManager.GoToState(listBox, "DropNone", false);
            }

            if (e.Options.Status == DragStatus.DropComplete && destination is ListBoxItem)
            {
                ListBox listBox = ControlExtensions.FindItemsControlParent(e.Options.Destination) as ListBox;
                IList itemsSource = listBox.ItemsSource as IList;
                int index = itemsSource.IndexOf(e.Options.Destination.DataContext);
                DragDropOperation operation = e.Options.Payload as DragDropOperation;

                // Example: a destination at index 2 gives insert index 2 for Before and 3 for
                // After; the inserted item is then selected through a queued dispatcher call.
                int insertIndex = operation.DropPosition == DropPosition.Before ? index : index + 1;
                itemsSource.Insert(insertIndex, operation.Payload);

                listBox.Dispatcher.BeginInvoke(() => { listBox.SelectedIndex = insertIndex; });
            }

            if (e.Options.Status == DragStatus.DropComplete && destination is ListBox)
            {
                ListBox listBox = destination as ListBox;
                IList itemsSource = listBox.ItemsSource as IList;
                DragDropOperation operation = e.Options.Payload as DragDropOperation;

                // Dropping below the items appends the payload and then selects the last entry.
                itemsSource.Add(operation.Payload);

                listBox.Dispatcher.BeginInvoke(() => { listBox.SelectedIndex = itemsSource.Count - 1; });
            }
        }
    }
}
