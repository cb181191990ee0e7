using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Xml.Linq;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace USHistoryFlashcards
{
	public partial class StorageBrowser : UserControl
	{
		#region Variables
		
		public event EventHandler<SelectedCardSetChangedEventArgs> SelectedCardSetChanged;
		
		ObservableCollection<CardGroup> cardGroups;
		
		#endregion

		/// <summary>
		/// Clear IsDirty on storage
		/// </summary>
		public void ClearDirtyCardGroups()
		{
			foreach (var group in this.cardGroups)
			{
				group.IsDirty = false;
			}
		}
		
		/// <summary>
		/// Return a snapshot of card groups as list (for DataPackage)
		/// </summary>
		public List<CardGroup> CardGroups
		{
			get
			{
				// Builds a new list on each call, so callers can change it without touching the
				// bound collection.
				List<CardGroup> list = new List<CardGroup>();

				// Add each group
				foreach (var group in this.cardGroups)
				{
					list.Add(group);
				}

				return list;
			}
		}
		/// <summary>
		/// Constructor
		/// </summary>
		public StorageBrowser()
		{
			InitializeComponent();

			// The Delete-key shortcut is hooked up only in typing mode and never in the designer.
			if (!DesignerProperties.IsInDesignTool && Settings.GetSetting("TypingMode") == true)
			{
				this.KeyDown += StorageBrowser_KeyDown;
			}
		}

		/// <summary>
		/// Watch the Delete key to delete the selected nodes unless a node is being renamed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void StorageBrowser_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Delete)
			{
				var selected = (this.TreeViewStorage.SelectedItem as EditingBase);
				// Delete only acts when no node is being renamed, so the Delete key can still edit
				// text inside the name box.
				if (selected == null || selected.IsEditing == false)
				{
					this.Delete();
				}
			}
		}

		/// <summary>
		/// Return the selected nodes, both card groups and card sets.
		/// </summary>
		/// <returns></returns>
		private System.Collections.IList GetSelectedItems()
		{
			List<EditingBase> selectedItems = new List<EditingBase>();

			foreach (var group in this.cardGroups)
			{
				if (group.IsSelected)
				{
					selectedItems.Add(group);
				}

				// Sets are collected even when their group is also selected, so one delete may
				// list both a group and its sets.
				foreach (CardSet set in group.CardSets)
				{
					if (set.IsSelected)
					{
						selectedItems.Add(set);
					}
				}
			}

			return selectedItems;
		}

		/// <summary>
		/// Delete selected nodes (may be more than one because of multiselect)
		/// </summary>
		private void Delete()
		{
			// Get selected items
			var items = GetSelectedItems();
			int count = items.Count;
			if (count <= 0)
			{
				return;
			}

			if (MessageBox.Show(TextItems.Instance[TextItems.ConfirmDeletion_id], TextItems.Instance[TextItems.Warning_id], MessageBoxButton.OKCancel) == MessageBoxResult.OK)
			{
				// Walks the snapshot from first to last: with count 3 the indexes are 0, 1, 2.
				// Items are taken from the list returned by GetSelectedItems, not from the tree
				// that is being changed.
				for (; count > 0; count--)
				{
					var item = items[items.Count - count];
					var group = item as CardGroup;
					if (group != null)
					{
						// A removed group takes its sets with it. A set selected inside it is
						// still handled on a later pass.
						this.cardGroups.Remove(group);
						group.OnRemove();

						// And mark storage as dirty so changes are saved
						Storage.IsDirty = true;
						continue;
					}

					var set = item as CardSet;
					if (set != null)
					{
						set.CardGroup.RemoveCardSet(set);
					}
				}
			}

			// Focus returns to the tree even when the user cancels.
			this.TreeViewStorage.Focus();

			// Raise this so that main window updates display if deleted card was showing
			RaiseSelectedCardSetChanged(this.TreeViewStorage.SelectedItem as CardSet, true);
		}

		/// <summary>
		/// Create new card group and begin renaming operation
		/// </summary>
		private void CreateCardGroup()
		{
			CardGroup newGroup = Storage.CreateCardGroup(TextItems.Instance[TextItems.NewGroup_id]);
			this.cardGroups.Add(newGroup);
			// Selecting the new group shows it at once in the tree.
			this.TreeViewStorage.SelectedItem = newGroup;
		}

		/// <summary>
		/// Create CardSet in selected group and begin renaming operation
		/// </summary>
		private void CreateCardSet()
		{
			var parent = GetSelectedCardGroup();
			if (parent != null)
			{
				CardSet cardSet = parent.AddCardSet();
				cardSet.Name = TextItems.Instance[TextItems.NewSet_id];
				// The new set is expected to be last in the group's list, so selecting it puts it
				// in focus for renaming.
				this.TreeViewStorage.SelectedItem = parent.CardSets.Last();
			}
		}

		/// <summary>
		/// Return the selected card group, or the group of the selected card set
		/// </summary>
		/// <returns></returns>
		private CardGroup GetSelectedCardGroup()
		{
			CardGroup group = this.TreeViewStorage.SelectedItem as CardGroup;
			if (group != null)
			{
				return group;
			}

			CardSet cardSet = this.TreeViewStorage.SelectedItem as CardSet;
			if (cardSet != null)
			{
				return cardSet.CardGroup;
			}

			return null;
		}

		/// <summary>
		/// Track which item is selected
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TreeViewStorage_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
		}

		/// <summary>
		/// Raise event
		/// </summary>
		/// <param name="cardSet"></param>
		/// <param name="selectFirstCard"></param>
		public void RaiseSelectedCardSetChanged(CardSet cardSet, bool selectFirstCard)
		{
			if (this.SelectedCardSetChanged != null)
			{
				this.SelectedCardSetChanged(this, new SelectedCardSetChangedEventArgs { CardSet = cardSet, SelectFirstCard = selectFirstCard });
			}
		}

		/// <summary>
		/// When a CardSet is selected with the mouse, ensure UI is correct
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CardSet_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
		   var item = (sender as FrameworkElement).DataContext as CardSet;
		   TreeViewStorage.SelectItem(item);
		   // Clicking a set shows it and selects its first card.
		   RaiseSelectedCardSetChanged(item, true);
		}
		
		/// <summary>
		/// User has clicked on 'New'. Show popup menu.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnNew_Click(object sender, RoutedEventArgs e)
		{
			IEnumerable items = null;
			if (this.GetSelectedCardGroup() != null)
			{
				items = new string[] { TextItems.Instance[TextItems.NewGroup_id], TextItems.Instance[TextItems.NewSet_id] };
			}
			else
			{
				items = new string[] { TextItems.Instance[TextItems.NewGroup_id] };
			}

			// Now show them
			Menu menu = new Menu();
			menu.ItemsSource = items;
			menu.Closed += new EventHandler(Menu_Closed);
			menu.Show(new Point(6, 130));
		}

		/// <summary>
		/// React to selecion in New menu
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Menu_Closed(object sender, EventArgs e)
		{
			// A menu closed with no choice gives null, which maps to -1 and does nothing. Index 1
			// exists only when a group or set was selected when the menu opened.
			switch((sender as Menu).SelectedIndex ?? -1)
			{
				case 0:
					this.CreateCardGroup();
					break;
				case 1:
					this.CreateCardSet();
					break;
			}
		}

		/// <summary>
		/// User has clicked on 'Rename'
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnRename_Click(object sender, RoutedEventArgs e)
		{
			this.TreeViewStorage.BeginEdit();
		}

		/// <summary>
		/// User has clicked on 'Delete'
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnDelete_Click(object sender, RoutedEventArgs e)
		{
			// Delete selected nodes
			this.Delete();
		}


		/// <summary>
		/// User has clicked on Save
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnSave_Click(object sender, RoutedEventArgs e)
		{
			App.Instance.Save(false);
		}

		/// <summary>
		/// Backup user's data
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnBackup_Click(object sender, RoutedEventArgs e)
		{
			BackupRestore backupRestore = new BackupRestore();
			// The dialog is shown only when the backup step succeeds.
			if (backupRestore.Backup())
			{
				backupRestore.Show();
			}
		}

		/// <summary>
		/// User has clicked on 'Import'
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnImport_Click(object sender, RoutedEventArgs e)
		{
			CardSet cardSet = TreeViewStorage.SelectedItem as CardSet;
			if (cardSet == null)
			{
				MessageBox.Show(TextItems.Instance[TextItems.ImportError_id], TextItems.Instance[TextItems.ImportErrorTitle_id], MessageBoxButton.OK);
				return;
			}

			// Saves pending edits before the import writes into storage.
			App.Instance.Save(false);

			using (var stream = MainContent.BrowseForFile(TextItems.Instance[TextItems.ImportTitle_id]))
			{
				if (stream != null)
				{
					this.Import(stream, cardSet);

					MessageBox.Show(TextItems.Instance[TextItems.ImportInfo_id], TextItems.Instance[TextItems.Information_id], MessageBoxButton.OK);
					// After an import the main window is closed, so the user restarts to see the
					// new cards.
					Application.Current.MainWindow.Close();
				}
			}
		}


		/// <summary>
		/// Read cards from a stream into a card set
		/// </summary>
		/// <param name="stream">File stream of text file to import</param>
		/// <param name="cardSet">Card set to import the cards into</param>
		private void Import(System.IO.FileStream stream, CardSet cardSet)
		{
			// Get set root element
			XElement setElement = cardSet.StorageElement;
			// A set without a storage element cannot receive cards, so the stream is left unread.
			if (setElement == null)
			{
				return;
			}

			// Cards go under the set's Cards element, where the loader looks; it is created when
			// missing.
			XElement cardsElement = setElement.Element("Cards");
			if (cardsElement == null)
			{
				cardsElement = new XElement("Cards");
				setElement.Add(cardsElement);
			}

			using (StreamReader sr = new StreamReader(stream))
			{
				string line = sr.ReadLine() ?? String.Empty;

				while (true)
				{
					// Skip any lines until get to -- Front
					if (!line.StartsWith("-- Front"))
					{
						line = sr.ReadLine();
					}
					else
					{
						// Drops the "-- Front" marker and any following spaces, so "-- Front
						// Boston Tea Party" becomes "Boston Tea Party".
						line = line.Remove(0, "-- Front".Length).TrimStart(new char[] { ' ' });

						// Each imported card holds two TEXT assets in order: assetFront first, then
						// assetBack, each filling the whole canvas.
						XElement cardElement = XElement.Parse(
							"<Card>" +
							"</Card>");

						// Front text is a single paragraph
						RichTextBox pasteArea = new RichTextBox() { BorderThickness = new Thickness(0), Background = new SolidColorBrush(Colors.Transparent) };

						Run frontRun = new Run();
						frontRun.Text = line;

						Paragraph frontParagraph = new Paragraph();
						frontParagraph.Inlines.Add(frontRun);

						pasteArea.Blocks.Add(frontParagraph);

						// Create front text asset and put in card
						XElement frontElement = XElement.Parse(
							"<assetFront left=\"0\" top=\"0\" width=\"1\" height=\"1\"></assetFront>");
						// The RichTextBox is used only to carry paragraphs into SaveTextAsset. It
						// is never shown.
						Storage.SaveTextAsset(frontElement, pasteArea);
						cardElement.Add(frontElement);

						// Back text is every line up to the next card
						pasteArea = new RichTextBox() { BorderThickness = new Thickness(0), Background = new SolidColorBrush(Colors.Transparent) };

						line = sr.ReadLine();
						// Back text runs until the next "-- Front" line or the end of the file.
						// Each line becomes its own paragraph, so a three-line back gives three
						// paragraphs.
						while (line != null && !line.StartsWith("-- Front"))
						{
							if (line.StartsWith("-- Back"))
							{
								// A "-- Back" marker is dropped the same way as the front one;
								// the rest of its line is the first paragraph of the back text.
								line = line.Remove(0, "-- Back".Length).TrimStart(new char[] { ' ' });
							}

							Run backRun = new Run();
							backRun.Text = line;

							Paragraph backParagraph = new Paragraph();
							backParagraph.Inlines.Add(backRun);

							pasteArea.Blocks.Add(backParagraph);

							// Read new line of data
							try
							{
								// If a read fails, the empty string is taken as the next line and
								// is added as a blank paragraph.
								line = sr.ReadLine();
							}
							catch
							{
								line = string.Empty;
							}
						}

						// Create back text asset and put in card
						XElement backElement = XElement.Parse(
							"<assetBack left=\"0\" top=\"0\" width=\"1\" height=\"1\"></assetBack>");
						Storage.SaveTextAsset(backElement, pasteArea);
						cardElement.Add(backElement);

						// Add card to card set
						cardsElement.Add(cardElement);
					}

					// The loop ends only when the reader reports end of stream. Lines before the
					// first "-- Front" are skipped one per pass.
					if (sr.EndOfStream)
					{
						break;
					}
				}

				// Saves all storage once, after every card has been added to the set's Cards.
				Storage.Save();
			}
		}

		/// <summary>
		/// Print selected card sets
		/// </summary>
		private void btnPrint_Click(object sender, RoutedEventArgs e)
		{
			PrintProgress printProgress = new PrintProgress();
			printProgress.Show();
			printProgress.PrintCardSets(this.GetSelectedCardSets());
		}

		/// <summary>
		/// When a CardGroup is selected with the mouse, ensure UI is correct
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CardGroup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			TreeViewStorage.SelectItem((sender as FrameworkElement).DataContext as CardGroup);
			// Clicking a group clears the shown set and does not select a first card.
			RaiseSelectedCardSetChanged(null, false);
		}

		/// <summary>
		/// Import the library exported to the Documents folder
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ImportLibrary_Click(object sender, RoutedEventArgs e)
		{
			// Storage is unloaded before the restore starts. It is reloaded when the restore is
			// done, whether it succeeded, failed or never started.
			this.Unload();

			BackupRestore backupRestore = new BackupRestore();
			backupRestore.Done += new EventHandler<BackupRestoreArgs>(backupRestore_Done);
			backupRestore.ImportIsolatedStorage();
		}

		/// <summary>
		/// Reload what storage now holds
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void backupRestore_Done(object sender, BackupRestoreArgs e)
		{
			BackupRestore backupRestore = (BackupRestore)sender;
			// The handler is detached first, so this BackupRestore instance never calls back
			// twice.
			backupRestore.Done -= new EventHandler<BackupRestoreArgs>(backupRestore_Done);

			// A failed import leaves storage as the copy left it; loading it keeps the browser
			// from staying empty with no card groups.
			this.Load();
		}

		/// <summary>
		/// Export the library to the Documents folder
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ExportLibrary_Click(object sender, RoutedEventArgs e)
		{
			BackupRestore backupRestore = new BackupRestore();
			backupRestore.ExportIsolatedStorage();
		}


		/// <summary>
		/// Load from IS
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Load_Click(object sender, RoutedEventArgs e)
		{
			Load();
		}
		
		/// <summary>
		/// Unload IS
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Unload_Click(object sender, RoutedEventArgs e)
		{
			Unload();
		}
		#region Data Access
		/// <summary>
		/// Load isosftorage
		/// </summary>
		public void Load()
		{
			// Replaces the bound collection with a new one built from storage. The tree is then
			// rebound to it.
			this.cardGroups = new ObservableCollection<CardGroup>(Storage.Load());
			TreeViewStorage.ItemsSource = this.cardGroups;

			// Clear new item queue
			ModifiedItemsContainer.Items.Clear();

			// Treat as saved
			Storage.IsDirty = false;
		}

		/// <summary>
		/// Unload iso storage
		/// </summary>
		public void Unload()
		{
			// Tells listeners that nothing is selected before the data goes away. Members that
			// walk cardGroups must not be called until Load runs again.
			RaiseSelectedCardSetChanged(null, false);
			TreeViewStorage.ItemsSource = null;
			this.cardGroups = null;

			// Clear new item queue
			ModifiedItemsContainer.Items.Clear();

			// Treat as saved
			Storage.IsDirty = false;
		}
		#endregion

		/// <summary>
		/// Select sets and card matching result in search results listbox
		/// </summary>
		/// <param name="result"></param>
		public void SelectSearchResult(SearchResult result)
		{
			// The card set is raised first so the thumbnail list holds that set's cards before the
			// card is chosen.
			this.RaiseSelectedCardSetChanged(result.CardSet, false);
			ThumbnailList thumbnailList = App.Instance.MainContent.ThumbnailList;

			// Select card if can find it
			thumbnailList.SelectedCard = result.Card;

			thumbnailList.SelectedCard = result.Card;
		}

		/// <summary>
		/// Initiate play of all
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnPlayAll_Click(object sender, RoutedEventArgs e)
		{
			App.Instance.MainContent.StartPlay(MainContent.PlayMode.All);
		}

		/// <summary>
		/// Initiate play of selected
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnPlaySelected_Click(object sender, RoutedEventArgs e)
		{
			App.Instance.MainContent.StartPlay(MainContent.PlayMode.Selected);
		}

		/// <summary>
		/// Return collection of selected card sets
		/// </summary>
		/// <returns></returns>
		public List<CardSet> GetSelectedCardSets()
		{
			List<CardSet> cardSets = new List<CardSet>();

			foreach (var group in this.cardGroups)
			{
				foreach (var cardSet in group.CardSets)
				{
					// A selected group counts all of its sets as selected.
					if (group.IsSelected || cardSet.IsSelected)
					{
						cardSets.Add(cardSet);
					}
				}
			}

			return cardSets;
		}

		/// <summary>
		/// Return all card sets
		/// </summary>
		/// <returns></returns>
		public List<CardSet> GetAllCardSets()
		{
			List<CardSet> cardSets = new List<CardSet>();

			foreach (var group in this.cardGroups)
			{
				foreach (var cardSet in group.CardSets)
				{
					cardSets.Add(cardSet);
				}
			}

			return cardSets;
		}

		/// <summary>
		/// Return the total number of cards
		/// </summary>
		public int TotalCardCount
		{
			get
			{
				int count = 0;
				foreach (var group in this.cardGroups)
				{
					foreach (var cardSet in group.CardSets)
					{
						// Counts every card in every set, whatever is selected.
						count += cardSet.Cards.Count();
					}
				}

				return count;
			}
		}
	}
}
