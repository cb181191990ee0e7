using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Collections.Generic;

namespace USHistoryFlashcards
{
    /// <summary>
    /// TreeView with ability to begin editing a node
    /// </summary>
    public class TreeViewEx : TreeView
    {
        private string originalText;
        List<EditingBase> selectedItems = new List<EditingBase>();

        private bool ctrlDown { get { return KeyboardTools.IsKeyDown(ModifierKeys.Control); } }

        public new object SelectedItem
        {
            get { return base.SelectedItem; }
            set
            {
                if (base.SelectedItem != value)
                {
                    // Selection is driven through the item's container. A set in a collapsed group
                    // has none until the group is expanded and laid out.
                    TreeViewItem selTreeViewItem = this.GetContainerFromItem(value);
                    CardSet cardSet = value as CardSet;
                    if (selTreeViewItem == null && cardSet != null)
                    {
                        TreeViewItem parentTreeViewItem = this.GetContainerFromItem(cardSet.CardGroup);
                        parentTreeViewItem.IsExpanded = true;
                        parentTreeViewItem.UpdateLayout();
                        selTreeViewItem = this.GetContainerFromItem(value);
                    }
                    if (selTreeViewItem != null)
                        selTreeViewItem.IsSelected = true;
                }
            }
        }
        public System.Collections.IList SelectedItems
        {
            // Filled by OnSelectedItemChanged: the items whose IsSelected is set.
            get { return selectedItems; }
        }
        /// <summary>
        /// Tracks the selected items: a plain click replaces the selection, a click with Ctrl
        /// held adds the item to it. IsSelected is set on each item, then the event is raised.
        /// </summary>
        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            SelectItem(e.NewValue as EditingBase);
            base.OnSelectedItemChanged(e);
        }
        /// <summary>
        /// Also called for a click on an item: the tree raises no SelectedItemChanged for a click
        /// on its current item, which a plain click must still leave alone selected.
        /// </summary>
        public void SelectItem(EditingBase newItem)
        {
            if (!ctrlDown)
            {
                foreach (EditingBase item in selectedItems)
                    item.IsSelected = false;
                selectedItems.Clear();
            }
            if (newItem != null && !selectedItems.Contains(newItem))
            {
                newItem.IsSelected = true;
                selectedItems.Add(newItem);
            }
        }
        /// Can't use the KeyDown because the textbox will capture the key before the 
        /// treeview see it. So instead, KeyUp
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            // F2 starts editing the selected node.
            if (e.Key == Key.F2)
                BeginEdit();
        }
        public void BeginEdit()
        {
            EditingBase editable;
            editable = SelectedItem as EditingBase;

            if (editable != null)
            {
                // F2 again during an edit leaves it as it is: its original text and handlers stay.
                if (editable.IsEditing)
                    return;
                // The item is flagged as editing first so its template can show the text box
                // before it is searched for.
                editable.IsEditing = true;
            }
            if (SelectedItem != null)
            {
                TreeViewItem selectedTreeViewItem = this.GetContainerFromItem(SelectedItem);
                TextBox textBox = VisualHelper.FindVisualChild<TextBox>(selectedTreeViewItem);
                if (textBox != null)
                {
                    // Kept so Escape can put the text back.
                    originalText = textBox.Text;
                    // Places the caret at the end of the existing text.
                    textBox.SelectionStart = textBox.Text.Length;
                    // Handlers are attached per edit and removed in EndEdit, so each edit must end
                    // once or they pile up.
                    textBox.KeyUp += new KeyEventHandler(TextBox_KeyUp);
                    textBox.LostFocus += new RoutedEventHandler(TextBox_LostFocus);
                    textBox.Focus();
                }
            }
        }
        /// <summary>
        /// Cleanup for the text box when done editing
        /// </summary>
        private void EndEdit(TextBox textBox, bool accept = true)
        {
            (textBox.GetBindingExpression(TextBox.TextProperty).DataItem as EditingBase).IsEditing = false;
            // Accepting pushes the typed text to the bound item; rejecting restores the text saved
            // when editing began.
            if (accept)
                textBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            else
                textBox.Text = originalText;

            // Unhooking keeps a later focus loss from ending an edit that is already finished.
            textBox.LostFocus -= new RoutedEventHandler(TextBox_LostFocus);
            textBox.KeyUp -= new KeyEventHandler(TextBox_KeyUp);
        }
        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape discards the change and Enter keeps it; other keys leave editing open.
            if (e.Key == Key.Escape)
            {
                EndEdit(sender as TextBox, false);
            }
            else if (e.Key == Key.Enter)
            {
                EndEdit(sender as TextBox, true);
            }
        }
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box counts as accepting the change.
            EndEdit(sender as TextBox, true);
        }

    }
}
