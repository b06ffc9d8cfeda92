/*
 * Shows a row of segments, held in the template's UniformItemsLayout, and displays the selected
 * segment's Content in the template's ContentPresenter. Changes to SegmentItems are mirrored into
 * the holder's children. Taps and bound SelectedIndex changes both go through UpdateSelectedIndex,
 * which marks one item selected and moves its Content into the presenter. The holder must already
 * be resolved by OnApplyTemplate, since the collection handler and tap wiring act on it.
 */
namespace InsightConnect.Views.SegmentControl;

using CommunityToolkit.Maui.Layouts;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

[ContentProperty(nameof(SegmentItems))]
public partial class SegmentControl : TemplatedView
{
    public SegmentControl()
    {
        InitializeComponent();

        SegmentItems = [];

        // At construction the template has not been applied yet, so _holder is still null and this
        // call returns at its guard.
        UpdateIsEnabled();
    }

    #region Constants

    /// <summary>
    /// Must match the x:Name values of the parts in the control template.
    /// </summary>
    const string _elementHolder = "PART_Holder";
    const string _elementPresenter = "PART_Presenter";

    #endregion Constants

    #region Fields

    UniformItemsLayout? _holder;
    ContentPresenter? _presenter;

    #region Bindable Backing Fields

    public static readonly BindableProperty SelectedIndexProperty =
        BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SegmentControl), 0, BindingMode.TwoWay, propertyChanged: OnSelectedIndexChanged);

    public static readonly BindableProperty HeightProperty =
        BindableProperty.Create(nameof(Height), typeof(double), typeof(SegmentControl), 40d, BindingMode.OneWay);

    #endregion Properties

    #endregion Fields

    #region Properties

    public ObservableCollection<SegmentItem> SegmentItems { get; set; }

    #region Bindable Properties

    private static void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue) =>
        (bindable as SegmentControl)?.UpdateSelectedIndex();

    public int SelectedIndex
    {
        get => (int)GetValue(SelectedIndexProperty);
        set => SetValue(SelectedIndexProperty, value);
    }

    public double Height
    {
        get => (double)GetValue(HeightProperty);
        set => SetValue(HeightProperty, value);
    }

    #endregion Bindable Properties

    #endregion Properties

    #region Event

    public event EventHandler<int>? SelectedIndexChanged;

    #endregion Event

    #region Public Methods

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // A missing or differently typed part leaves the field null.
        _holder = GetTemplateChild(_elementHolder) as UniformItemsLayout;
        _presenter = GetTemplateChild(_elementPresenter) as ContentPresenter;
    }

    #endregion Public Methods

    #region Event

    /// <summary>
    /// Removals run before additions, so a Replace notification swaps the old item for the new one.
    /// </summary>
    void OnSegmentedItemsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.OldItems != null)
        {
            foreach (SegmentItem old in e.OldItems)
            {
                ClearSegmentedItem(old);
            }
        }
        if (e.NewItems != null)
        {
            foreach (SegmentItem newItem in e.NewItems)
            {
                AddSegmentedItem(newItem);
            }
        }

        UpdateIsEnabled();
        UpdateSelectedIndex();
    }

    void UpdateSelectedIndex()
    {
        // Leaves early when the index has no SegmentItem at that position (for example -1 or past
        // the end) or the item is already selected; the second check keeps a repeated call from
        // raising the event again.
        if (_holder.Children.ElementAtOrDefault(SelectedIndex) is not SegmentItem chosenSegmentItem || chosenSegmentItem.IsSelected)
        {
            return;
        }

        // Raised before the IsSelected flags and presenter content change.
        SelectedIndexChanged?.Invoke(this, SelectedIndex);

        int segmentIndex = 0;
        // The counter advances for every child, not only SegmentItems, so SelectedIndex means a
        // position in the holder; with SelectedIndex 2 and children A, B, C, only C is selected
        // and C.Content is shown.
        foreach (IView item in _holder.Children)
        {
            if (item is SegmentItem segmentedItem)
            {
                segmentedItem.IsSelected = SelectedIndex == segmentIndex;
                // Update the selected SegmentedItem view.
                if (segmentedItem.IsSelected)
                {
                    _presenter.Content = segmentedItem.Content;
                    if (_presenter.Content is not null)
                    {
                        // The moved content takes the control's own context rather than the
                        // item's.
                        _presenter.Content.BindingContext = BindingContext;
                    }
                }
            }
            segmentIndex++;
        }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // Keeps the displayed content in step when the page's context arrives or changes.
        if (_presenter.Content is not null)
        {
            _presenter.Content.BindingContext = BindingContext;
        }
    }

    void UpdateIsEnabled()
    {
        if (_holder is null)
        {
            return;
        }

        if (IsEnabled)
        {
            // Unsubscribing first keeps repeated calls from attaching the handler twice.
            SegmentItems.CollectionChanged -= OnSegmentedItemsCollectionChanged;
            SegmentItems.CollectionChanged += OnSegmentedItemsCollectionChanged;

            foreach (IView item in _holder.Children)
            {
                if (item is SegmentItem segmentedItem)
                {
                    var tappedGestureRecognizer = new TapGestureRecognizer();
                    tappedGestureRecognizer.Tapped += OnSegmentedItemTapped;
                    // Only adds a recognizer when the item has none, so one already attached, or
                    // one supplied by the caller, blocks the tap handler.
                    if (!segmentedItem.GestureRecognizers.Any())
                    {
                        segmentedItem.GestureRecognizers.Add(tappedGestureRecognizer);
                    }
                }
            }
        }
        else
        {
            SegmentItems.CollectionChanged -= OnSegmentedItemsCollectionChanged;
            foreach (IView item in _holder.Children)
            {
                if (item is SegmentItem segmentedItem)
                {
                    // Removes every recognizer on the item, including any not added here.
                    segmentedItem.GestureRecognizers.Clear();
                }
            }
        }
    }

    void OnSegmentedItemTapped(object? sender, EventArgs e)
    {
        if (sender is SegmentItem segmentedItem)
        {
            int chosenIndex = _holder.Children.IndexOf(segmentedItem);
            // Setting the property runs OnSelectedIndexChanged, which updates the selection;
            // tapping the current item sets the same value and changes nothing.
            SelectedIndex = chosenIndex;
        }
    }

    void ClearSegmentedItem(SegmentItem segmentedItem)
    {
        if (_holder is null)
        {
            return;
        }

        _ = _holder.Children.Remove(segmentedItem);
    }

    bool AddSegmentedItem(SegmentItem segmentedItem)
    {
        // Returns false, adding nothing, when the holder is missing or already holds this item, so
        // one item never appears twice.
        if (_holder is null || _holder.Children.Contains(segmentedItem))
        {
            return false;
        }
        segmentedItem.HeightRequest = Height;
        _holder.Children.Add(segmentedItem);
        return true;
    }
    #endregion Event
}
