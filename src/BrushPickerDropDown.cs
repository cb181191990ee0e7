using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace USHistoryFlashcards{
	/// <summary>
	/// A control that displays a ComboBoxEx that allows a user to choose a brush from a 
	/// predefined set. Also allows the user to open a color picker to select a custom
	/// color brush to use.
	/// </summary>
    public class BrushPickerDropDown: Control
    {
	    /// <summary>
	    /// Delegate representing a change in the brush selected in the brush picker control.
	    /// </summary>
	    /// <param name="sender">The brush picker control.</param>
	    /// <param name="e">Arguments for the selected brush changed event.</param>
	    public delegate void SelectedBrushChangedHandler(object sender, SelectedBrushEventArgs e);

        private ComboBoxEx comboBoxChooser = null;
        private Brush customBrush = null;
        private ObservableCollection<Brush> Brushes;
		private EventHandler customDropDownOpened = null;
		private EventHandler customDropDownClosed = null;

        /// <summary>
        /// Creates the control; its template comes from themes/Generic.xaml.
        /// </summary>
        public BrushPickerDropDown()
        {
            DefaultStyleKey = typeof(BrushPickerDropDown);
        }

        /// <summary>
		/// Fires when the selected brush changes.
        /// </summary>
		public event SelectedBrushChangedHandler SelectedBrushChanged
		{
			add
			{
				// Lock-free subscription: the delegate is combined from a snapshot and swapped in
				// with CompareExchange, retrying whenever another thread changed the field in
				// between, so concurrent add or remove calls never lose a handler.
				SelectedBrushChangedHandler handler, comparison, newHandler;
				handler = _customBrushChanged;
				do
				{
					comparison = handler;
					newHandler = (SelectedBrushChangedHandler)Delegate.Combine(comparison, value);
					handler = System.Threading.Interlocked.CompareExchange(ref _customBrushChanged, newHandler, comparison);
				} while (handler != comparison);
			}
			remove
			{
				SelectedBrushChangedHandler handler, comparison, newHandler;
				handler = _customBrushChanged;
				do
				{
					comparison = handler;
					newHandler = (SelectedBrushChangedHandler)Delegate.Remove(comparison, value);
					handler = System.Threading.Interlocked.CompareExchange(ref _customBrushChanged, newHandler, comparison);
				} while (handler != comparison);
			}
		}
		private SelectedBrushChangedHandler _customBrushChanged;
		
		
		/// <summary>
		/// Fires when the drop down opens.
		/// </summary>
		public event EventHandler DropDownOpened
		{
			add
			{
				EventHandler handler, comparison, newHandler;
				handler = customDropDownOpened;
				do
				{
					comparison = handler;
					newHandler = (EventHandler)Delegate.Combine(comparison, value);
					handler = System.Threading.Interlocked.CompareExchange(ref customDropDownOpened, newHandler, comparison);
				} while (handler != comparison);
			}
			remove
			{
				EventHandler handler, comparison, newHandler;
				handler = customDropDownOpened;
				do
				{
					comparison = handler;
					newHandler = (EventHandler)Delegate.Remove(comparison, value);
					handler = System.Threading.Interlocked.CompareExchange(ref customDropDownOpened, newHandler, comparison);
				} while (handler != comparison);
			}
		}

		/// <summary>
		/// Fires when the drop down closes
		/// </summary>
		public event EventHandler DropDownClosed
		{
			add
			{
				EventHandler handler, comparison, newHandler;
				handler = customDropDownClosed;
				do
				{
					comparison = handler;
					newHandler = (EventHandler)Delegate.Combine(comparison, value);
					handler = System.Threading.Interlocked.CompareExchange(ref customDropDownClosed, newHandler, comparison);
				} while (handler != comparison);
			}
			remove
			{
				EventHandler handler, comparison, newHandler;
				handler = customDropDownClosed;
				do
				{
					comparison = handler;
					newHandler = (EventHandler)Delegate.Remove(comparison, value);
					handler = System.Threading.Interlocked.CompareExchange(ref customDropDownClosed, newHandler, comparison);
				} while (handler != comparison);
			}
		}

        /// <summary>
        /// Gets or sets the selected brush.
        /// </summary>
        public Brush SelectedBrush
        {
            get
            {
                return GetValue(SelectedBrushProperty) as Brush;
            }
            set
            {
                SetValue(SelectedBrushProperty, value);
            }
        }
        public static readonly DependencyProperty SelectedBrushProperty = DependencyProperty.Register("SelectedBrush", typeof(Brush), typeof(BrushPickerDropDown), new PropertyMetadata(null, OnSelectedBrushChanged));
        private static void OnSelectedBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dropDown = d as BrushPickerDropDown;
            var brush = e.NewValue as Brush;

            dropDown.UpdateCustomBrush(brush);
        }

		/// <summary>
		/// Gets or sets whether the control's drop down is currently open.
		/// </summary>
		public bool IsDropDownOpen
		{
			get
			{
				return (bool)GetValue(IsDropDownOpenProperty);
			}
			set
			{
				SetValue(IsDropDownOpenProperty, value);
			}
		}
		public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(BrushPickerDropDown), new PropertyMetadata(false, OnIsDropDownOpenPropertyChanged));
		private static void OnIsDropDownOpenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var dropDown = d as BrushPickerDropDown;
			var isOpen = (bool)e.NewValue;

			// Before OnApplyTemplate has found the Chooser part there is nothing to open yet;
			// OnApplyTemplate applies the value then.
			if (dropDown.comboBoxChooser != null)
				dropDown.comboBoxChooser.IsDropDownOpen = isOpen;
		}

        /// <summary>
        /// Applies the control template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must provide a ComboBoxEx named Chooser and a Button named
            // OpenColorPicker; the casts throw if either is missing or of another type.
            comboBoxChooser = (ComboBoxEx)this.GetTemplateChild("Chooser");

            // The list is rebuilt from the stock brushes each time the template is applied, which
            // also drops any earlier custom entry.
            Brushes = new ObservableCollection<Brush>();
            foreach (SolidColorBrush brush in StockSolidBrushes.Brushes)
            {
                Brushes.Add(brush);
            }
            comboBoxChooser.ItemsSource = Brushes;

            // A SelectedBrush or IsDropDownOpen set before the template existed was not reflected
            // in the list, so each is applied now.
            if (SelectedBrush != null)
            {
                UpdateCustomBrush(SelectedBrush);
            }
            comboBoxChooser.IsDropDownOpen = IsDropDownOpen;

			// Handlers are attached after the initial selection so that syncing SelectedBrush does
			// not feed back through SelectionChanged during setup.
			comboBoxChooser.SelectionChanged += this.comboBoxChooser_SelectionChanged;
			comboBoxChooser.DropDownOpened += this.comboBoxChooser_DropDownOpened;
			comboBoxChooser.DropDownClosed += this.comboBoxChooser_DropDownClosed;

            Button openColorPicker = (Button)this.GetTemplateChild("OpenColorPicker");
            openColorPicker.Click += this.openColorPicker_Click;
        }

		private void comboBoxChooser_DropDownClosed(object sender, EventArgs args)
		{
			OnDropDownClosed();
		}

		private void comboBoxChooser_DropDownOpened(object sender, EventArgs args)
		{
			OnDropDownOpened();
		}

		private void comboBoxChooser_SelectionChanged(object sender, SelectionChangedEventArgs args)
		{
			// AddedItems is empty when the selection is cleared; SelectedBrush is then left as it
			// was.
			if (args.AddedItems.Count > 0)
			{
				this.SelectedBrush = (Brush)args.AddedItems[0];
			}
		}

		private void OnDropDownOpened()
        {
			// Copying the field into a local first would avoid a race with a concurrent remove
			// between the null check and the call.
			if (customDropDownOpened != null)
			{
				customDropDownOpened(this, new EventArgs());
			}
        }

        /// <summary>
        /// Called when the drop down is closed
        /// </summary>
        private void OnDropDownClosed()
        {
			if (customDropDownClosed != null)
			{
				customDropDownClosed(this, new EventArgs());
			}
        }

        /// <summary>
        /// Called when the open color picker button is clicked
        /// </summary>
        private void openColorPicker_Click(object sender, RoutedEventArgs e)
        {
            ShowColorPicker();
        }

        private void ShowColorPicker()
        {
            // Show the color picker
            // User selects a color
            // you get the selected color
            // you set that brush as the selected brush

            ChildWindow c = new ChildWindow();
            ColorPicker picker = new ColorPicker();
            c.Content = picker;

            // A non-solid selected brush leaves the picker at its own default colour, while no
            // selection starts it at opaque mid-grey (128, 128, 128).
            if (SelectedBrush != null)
            {
                var solidColorBrush = SelectedBrush as SolidColorBrush;
                if (solidColorBrush != null)
                {
                    picker.SelectedColor = solidColorBrush.Color;
                }
            }
            else
            {
                picker.SelectedColor = System.Windows.Media.Color.FromArgb(255, 128, 128, 128);
            }

            c.Closed += this.handleColorPickerClosed;

            c.Show();
        }

        /// <summary>
        /// Runs however the window was closed, including cancel, so the picker's current colour is
        /// always applied as the custom brush.
        /// </summary>
        void handleColorPickerClosed(object sender, EventArgs e)
        {
            var color = ((sender as ChildWindow).Content as ColorPicker).SelectedColor;
            // This updates the list and raises SelectedBrushChanged, but SelectedBrush itself only
            // changes through the combo box selection that follows.
            UpdateCustomBrush(new SolidColorBrush(color));
        }

        private void UpdateCustomBrush(Brush newBrush)
        {
            // Before the template is applied Brushes is still null, so only the event is raised
            // here; OnApplyTemplate later calls back in to sync the list with SelectedBrush.
            if (Brushes != null)
            {
                Brush firstMatchingBrush = null;
                var newSolidBrush = newBrush as SolidColorBrush;
                if (newSolidBrush != null)
                {
                    // Only solid brushes are matched by colour; any other brush never matches a
                    // stock entry and is always added as the custom entry.
                    firstMatchingBrush = Brushes.Cast<Brush>().Where(ci =>
                                                                        ci is SolidColorBrush && 
                                                                        (ci as SolidColorBrush).Color == newSolidBrush.Color).FirstOrDefault();
                }

                // At most one custom brush sits in the list: the previous custom entry is removed
                // before the new one is appended, so picking several custom colours in turn never
                // grows the list beyond the stock set plus one.
                if (firstMatchingBrush == null)
                {
                    if (customBrush != null)
                    {
                        Brushes.Remove(customBrush);
                    }
                    Brushes.Add(newBrush);
                    customBrush = newBrush;
                    firstMatchingBrush = newBrush;
                }

                // Setting SelectedItem raises the combo box's SelectionChanged, which writes
                // SelectedBrush back; when the value is unchanged the dependency property does not
                // call back again, so this does not loop.
                comboBoxChooser.SelectedItem = firstMatchingBrush;
            }

            // Raised on every update, including for a brush that matched a stock entry, so
            // handlers may see the same colour reported more than once.
            OnSelectedBrushChanged(newBrush);
        }

        /// <summary>
        /// Called when the selected brush has changed
        /// </summary>
        /// <param name="newBrush">The newly selected brush</param>
        private void OnSelectedBrushChanged(Brush newBrush)
        {
			if (_customBrushChanged != null)
			{
				_customBrushChanged(this, new SelectedBrushEventArgs(newBrush));
			}
        }
    }

    /// <summary>
    /// Event arguments for the brush changed event
    /// </summary>
	public class SelectedBrushEventArgs : EventArgs
	{
		/// <summary>
		/// The selected brush
		/// </summary>
		public readonly Brush SelectedBrush;

		/// <summary>
		/// Creates the event arguments for the given brush.
		/// </summary>
		/// <param name="selectedBrush">The selected brush</param>
		public SelectedBrushEventArgs(Brush selectedBrush)
		{
			SelectedBrush = selectedBrush;
		}
	}
}
