/*
 * A dropdown control that wraps a Picker taken from its control template and keeps it in step with
 * its own bindable properties. OnApplyTemplate looks up the template parts by name, records the
 * platform and theme colors, and then pushes the current property values into those parts. Later
 * property changes go through the same Update methods, most of which skip a part that was not
 * found. SelectedItem is linked to the picker's selection, and each change runs
 * SelectedItemChangedCommand when it can execute. The validation state switches the separator
 * between two theme colors and shows the error label while the control is invalid.
 */
using System.Collections;
using System.Windows.Input;
using CommunityToolkit.Maui.Views;
using InsightConnect.Models.UiModels;

namespace InsightConnect.Views;

	public partial class DropdownView : BaseControlView
	{
		#region Elements

		/// <summary>
		/// These names must match the template; a part that is renamed in the template leaves its
		/// field null, and its updates are silently skipped.
		/// </summary>
		private const string _elementGrid = "PART_Grid";
		private const string _elementPicker = "PART_Picker";
		private const string _elementDropDownIcon = "PART_DropDownIcon";
		private const string _elementSeparator = "PART_Separator";
		private const string _elementErrorLabel = "PART_ErrorLabel";

		#endregion Elements

		#region Fields

		private Grid? _grid;
		private Picker? _picker;
		private Image? _dropDownIcon;
		private BoxView? _separator;
		private Label? _errorLabel;
		/// <summary>
		/// Refreshed each time the template is applied; on WinUI the picker title is blanked and
		/// the dropdown icon stays hidden.
		/// </summary>
		private bool _isWinUI;
		/// <summary>
		/// Filled from the app resources; the separator is recolored only when both this color and
		/// the error color were found.
		/// </summary>
		private Color? _separatorColor;
		private Color? _errorColor;

		#endregion Fields

		#region Constructors

		public DropdownView() => InitializeComponent();

		#endregion Constructors

		#region BindableMethods

		public static readonly BindableProperty ItemsSourceProperty =
			BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(DropdownView), default(IList), propertyChanged: (b, o, n) => (b as DropdownView)?.UpdateItemsSource((IList)n));

		public IList? ItemsSource
		{
			get => (IList?)GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		public static readonly BindableProperty SelectedItemProperty =
		BindableProperty.Create(nameof(SelectedItem), typeof(TitleId), typeof(DropdownView), default(TitleId), defaultBindingMode: BindingMode.TwoWay, propertyChanged: (b, o, n) => (b as DropdownView)?.ExecuteSelectedItemChangedCommand((TitleId)n));

		public TitleId? SelectedItem
		{
			get => (TitleId?)GetValue(SelectedItemProperty);
			set => SetValue(SelectedItemProperty, value);
		}

		public static readonly BindableProperty SelectedItemChangedCommandProperty =
		BindableProperty.Create(nameof(SelectedItemChangedCommand), typeof(ICommand), typeof(DropdownView));

		public ICommand? SelectedItemChangedCommand
		{
			get => (ICommand?)GetValue(SelectedItemChangedCommandProperty);
			set => SetValue(SelectedItemChangedCommandProperty, value);
		}

		public static readonly BindableProperty ErrorMessageProperty =
		   BindableProperty.Create(nameof(ErrorMessage),
			   typeof(string),
			   typeof(DropdownView),
			   string.Empty,
			   propertyChanged: (b, o, n) => (b as DropdownView)?.UpdateErrorMessage((string)n));

		public string ErrorMessage
		{
			get => (string)GetValue(ErrorMessageProperty);
			set => SetValue(ErrorMessageProperty, value);
		}

		public static readonly BindableProperty IsValidProperty =
			BindableProperty.Create(nameof(IsValid),
				typeof(bool),
				typeof(DropdownView),
				defaultValue: true,
				propertyChanged: (b, o, n) => (b as DropdownView)?.UpdateValidationState((bool)n));

		public bool IsValid
		{
			get => (bool)GetValue(IsValidProperty);
			set => SetValue(IsValidProperty, value);
		}

		#endregion BindableMethods

		#region VirtualMethods

		protected override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Detaches the handler from the previous picker before the fields are overwritten, so
			// an old template's picker no longer calls back into this view.
			UnsubscribeEvents();

			_grid = GetTemplateChild(_elementGrid) as Grid;
			_picker = GetTemplateChild(_elementPicker) as Picker;
			_dropDownIcon = GetTemplateChild(_elementDropDownIcon) as Image;
			_separator = GetTemplateChild(_elementSeparator) as BoxView;
			_errorLabel = GetTemplateChild(_elementErrorLabel) as Label;
			// Set before InitializeControls, because the title and icon updates read it.
			_isWinUI = DeviceInfo.Platform == DevicePlatform.WinUI;

			// Colors are loaded before InitializeControls so that the first UpdateValidationState
			// can already color the separator.
			InitializeColors();
			SubscribeEvents();
			InitializeControls();
		}

		private void SubscribeEvents()
		{
			if (_picker is not null)
			{
				_picker.Unloaded += OnPickerUnloaded;
			}
		}

		private void UnsubscribeEvents()
		{
			if (_picker is not null)
			{
				_picker.Unloaded -= OnPickerUnloaded;
			}
		}

		private void InitializeControls()
		{
			UpdatePickerTitle();
			UpdateIsEnabled();
			UpdateItemsSource(ItemsSource);
			UpdateDropDownIconVisibility();
			UpdateErrorMessage(ErrorMessage);
			UpdateValidationState(IsValid);

			if (_picker is not null)
			{
				// Picker.SelectedItem binds two-way by default, so a user's choice writes back
				// into SelectedItem and fires its changed callback.
				_picker.SetBinding(Picker.SelectedItemProperty
					, static (DropdownView f) => f.SelectedItem
					, source: this);
			}
		}

		protected override void OnPropertyChanged(string? propertyName = default)
		{
			base.OnPropertyChanged(propertyName);

			// Only Title and IsEnabled are handled here; the other properties react through their
			// bindable callbacks.
			switch (propertyName)
			{
				case nameof(Title):
				{
					UpdatePickerTitle();
					break;
				}

				case nameof(IsEnabled):
				{
					UpdateIsEnabled();
					UpdateDropDownIconVisibility();
					break;
				}
			}
		}

		private void UpdatePickerTitle()
		{
			if (_picker is null)
			{
				return;
			}

			UpdateOnMainThread(() =>
			{
				_picker.Title = _isWinUI ? string.Empty : Title; // do not show Title on WinUI: DropdownView behaves like picker. On other platforms, DropdownView behaves like entry field.
			});
		}

		private void UpdateIsEnabled()
		{
			// Read before queuing, so the queued work applies the value as it was at call time.
			var isEnabled = IsEnabled;
			UpdateOnMainThread(() =>
			{
				if (_grid is not null)
				{
					_grid.IsEnabled = isEnabled;
				}

				if (_picker is not null)
				{
					_picker.IsEnabled = isEnabled;
				}
			});
		}

		private void UpdateItemsSource(IList? itemsSource)
		{
			if (_picker is null)
			{
				return;
			}

			UpdateOnMainThread(() =>
			{
				_picker.ItemsSource = itemsSource;
			});
		}

		private void UpdateDropDownIconVisibility()
		{
			if (_dropDownIcon is null)
			{
				return;
			}

			UpdateOnMainThread(() =>
			{
				// Example: on Android an enabled control shows the icon and a disabled one hides
				// it; on WinUI it is hidden in both cases.
				_dropDownIcon.IsVisible = !_isWinUI && IsEnabled;
			});
		}

		private void ExecuteSelectedItemChangedCommand(TitleId? selectedItem)
		{
			// A missing command, or CanExecute returning false, skips execution; a null selection
			// is passed through as it is.
			if (SelectedItemChangedCommand?.CanExecute(selectedItem) == true)
			{
				SelectedItemChangedCommand.Execute(selectedItem);
			}
		}

		private void OnDropDownIconTapped(object? sender, EventArgs e)
		{
			if (_picker is null)
			{
				return;
			}

			UpdateOnMainThread(() =>
			{
				// Toggles the picker, so tapping the icon closes it if it is focused and opens it
				// otherwise.
				if (_picker.IsFocused)
				{
					_picker.Unfocus();
				}
				else
				{
					_picker.Focus();
				}
			});
		}

		private void InitializeColors()
		{
			// Without resources both colors stay null and the separator keeps its template color.
			if (Application.Current?.Resources is null)
			{
				return;
			}

			if (Application.Current.Resources.TryGetValue("Separator", out var separator))
			{
				// A resource under this key that is not a Color makes this cast throw.
				_separatorColor = (Color)separator;
			}
			if (Application.Current.Resources.TryGetValue("Error", out var error))
			{
				_errorColor = (Color)error;
			}
		}

		private void UpdateErrorMessage(string errorMessage)
		{
			if (_errorLabel is not null)
			{
				UpdateOnMainThread(() =>
				{
					_errorLabel.Text = errorMessage;
				});
			}
		}

		private void UpdateValidationState(bool isValid)
		{
			UpdateOnMainThread(() =>
			{
				if (_separator is not null && _separatorColor is not null && _errorColor is not null)
				{
					_separator.Color = isValid ? _separatorColor : _errorColor;
				}

				if (_errorLabel is not null)
				{
					// The label is hidden whenever the control is valid, whatever its text.
					_errorLabel.IsVisible = !isValid;
				}
			});
		}

		private void OnPickerUnloaded(object? sender, EventArgs e)
		{
			// Prevent picker from being open when navigating back to this view
			if (_picker is not null)
			{
				UpdateOnMainThread(() =>
				{
					_picker.IsOpen = false;
				});
			}
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			// Runs on every size allocation; _grid is still null if the template has not been
			// applied yet.
			SetTitleLabelMaxWidth(width, _grid);
		}

		#endregion VirtualMethods
	}
