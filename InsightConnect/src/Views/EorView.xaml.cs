/*
 * Displays an EOR result for one of three tool families as an overlay that slides in and hides
 * itself again. Setting Eor, RtsEor or ClutchEor swaps the control template, records the family,
 * and for QX and Revolution recomputes the fault flag (QX also sets limit colours and icons).
 * Changing IsOpen runs the open or close path, restarts a one-shot auto-close timer and then sets
 * IsVisible on the main thread. Tapping the view navigates to "ResultPage" with the record of the
 * most recently set family. The view owns its timer and disposes it in Dispose.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Utils;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.ClutchTool;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Services;

namespace InsightConnect.Views;

/// <summary>
/// View that shows current EOR info. When this view is opened, it will automatically
/// close after a short duration.
/// </summary>
public partial class EorView : TemplatedView, IDisposable
{
    /// <summary>
    /// Milliseconds before an opened view closes itself, so 3000 gives three seconds.
    /// </summary>
    private const int _autoCloseDuration = 3000;
    /// <summary>
    /// Animation lengths in milliseconds; they are uint because TranslateToAsync takes a uint
    /// length.
    /// </summary>
    private const uint _closeAnimationDuration = 150;
    private const uint _openAnimationDuration = 250;

    private readonly INavigationService _navigationService;
    private readonly IMainThreadService _mainThreadService;
    /// <summary>
    /// Used for values below their low limit, while the next colour marks values at or above the
    /// high limit.
    /// </summary>
    private readonly Color _lowLimitColor = Color.FromArgb("#F18D05");
    private readonly Color _highLimitColor = Color.FromArgb("#FF5630");
    private readonly ImageSource _highLimitIcon = "high_limit.png";
    private readonly ImageSource _lowLimitIcon = "low_limit.png";

    /// <summary>
    /// Stays null until the first open, so the null-conditional Stop and Start calls do nothing
    /// before then.
    /// </summary>
    private TimerUtil? _timer;
    /// <summary>
    /// Holds the family of the EOR property set last; the tap handler uses it to choose which
    /// record to pass on.
    /// </summary>
    private ToolFamily _toolFamily;

    private bool _hasFault;

    /// <summary>
    /// Each setter raises a change notification even when the value is unchanged, so template
    /// bindings always refresh.
    /// </summary>
    public bool HasFault
    {
        get => _hasFault;
        private set
        {
            _hasFault = value;
            OnPropertyChanged();
        }
    }

    private Color _angleColor = Colors.White;

    public Color AngleColor
    {
        get => _angleColor;
        private set
        {
            _angleColor = value;
            OnPropertyChanged();
        }
    }

    private Color _torqueColor = Colors.White;

    public Color TorqueColor
    {
        get => _torqueColor;
        private set
        {
            _torqueColor = value;
            OnPropertyChanged();
        }
    }

    private ImageSource _angleLimitImage;

    public ImageSource AngleLimitImage
    {
        get => _angleLimitImage;
        private set
        {
            _angleLimitImage = value;
            OnPropertyChanged();
        }
    }

    private ImageSource _torqueLimitImage;

    public ImageSource TorqueLimitImage
    {
        get => _torqueLimitImage;
        private set
        {
            _torqueLimitImage = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public EorView()
    {
        InitializeComponent();

        _navigationService = ServicesProvider.GetService<INavigationService>();
        _mainThreadService = ServicesProvider.GetService<IMainThreadService>();

        // Starts hidden; UpdateIsOpen sets IsVisible from IsOpen after each open or close.
        IsVisible = false;

        AddGestureRecognizer();
    }

    /// <summary>
    /// Indicates that the <see cref="EorView"/> is opened.
    /// </summary>
    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    /// <summary>
    /// This is the current EOR info.
    /// </summary>
    public Eor? Eor
    {
        get => (Eor)GetValue(EorProperty);
        set => SetValue(EorProperty, value);
    }

    /// <summary>
    /// Revolution RTS current EOR info.
    /// </summary>
    public RtsEor? RtsEor
    {
        get => (RtsEor)GetValue(RtsEorProperty);
        set => SetValue(RtsEorProperty, value);
    }

    /// <summary>
    /// Clutch EOR info.
    /// </summary>
    public ClutchEor? ClutchEor
    {
        get => (ClutchEor)GetValue(ClutchEorProperty);
        set => SetValue(ClutchEorProperty, value);
    }

    /// <summary>
    /// Indicates that the <see cref="EorView"/> is opened.
    /// </summary>
    public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(
        nameof(IsOpen),
        typeof(bool),
        typeof(EorView),
        defaultValue: false,
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: IsOpenChanged);

    /// <summary>
    /// This is the current EOR info.
    /// </summary>
    public static readonly BindableProperty EorProperty = BindableProperty.Create(
        nameof(Eor),
        typeof(Eor),
        typeof(EorView),
        propertyChanged: (b, _, _) => ((EorView)b).SetEorUiProperties());

    /// <summary>
    /// RTS current EOR info.
    /// </summary>
    public static readonly BindableProperty RtsEorProperty = BindableProperty.Create(
        nameof(RtsEor),
        typeof(RtsEor),
        typeof(EorView),
        propertyChanged: (b, _, _) => ((EorView)b).SetRtsEorUiProperties());

    /// <summary>
    /// Clutch EOR info.
    /// </summary>
    public static readonly BindableProperty ClutchEorProperty = BindableProperty.Create(
        nameof(ClutchEor),
        typeof(ClutchEor),
        typeof(EorView),
        propertyChanged: (b, _, _) => ((EorView)b).SetClutchEorUiProperties());

    /// <summary>
    /// Runs only when IsOpen actually changes value; UpdateIsOpen is started without awaiting, and
    /// its error callback rethrows any exception.
    /// </summary>
    private static void IsOpenChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not EorView eorView)
        {
            return;
        }

        eorView.UpdateIsOpen().Await(ex => throw ex);
    }

    /// <summary>
    /// Open this <see cref="EorView"/>
    /// </summary>
    public async Task OpenAsync()
    {
        // Called from a closed state, this triggers IsOpenChanged, which re-enters OpenAsync
        // through UpdateIsOpen; IsOpen is already true by then, so it does not fire again.
        IsOpen = true;

        // Stop then Start restarts the countdown, so it runs from this open rather than from an
        // earlier one.
        _timer?.Stop();
        _timer?.Start();

        await OnOpenAnimation(this);
    }

    /// <summary>
    /// Close this <see cref="EorView"/>
    /// </summary>
    public async Task CloseAsync()
    {
        // While open, this only flips IsOpen; the change callback then calls CloseAsync again with
        // IsOpen false, and that second pass stops the timer and runs the close animation.
        if (IsOpen)
        {
            IsOpen = false;
            return;
        }

        _timer?.Stop();

        await OnCloseAnimation(this);
    }

    private async Task UpdateIsOpen()
    {
        if (IsOpen)
        {
            await OpenAsync();

            // The first open creates a one-shot timer (autoReset false) that calls AutoCloseView
            // once after 3000 ms; later opens restart the same timer.
            if (_timer is null)
            {
                _timer = new TimerUtil(TimeSpan.FromMilliseconds(_autoCloseDuration), AutoCloseView, autoReset: false);
                _timer.Start();
            }
            else
            {
                _timer.Stop();
                _timer.Start();
            }
        }
        else
        {
            await CloseAsync();
        }

        // Runs after the animation has finished, so on close the view slides away before it is
        // hidden; the update is queued on the main thread whichever path reached here.
        _mainThreadService.InvokeOnMainThread(() => IsVisible = IsOpen);
    }

    private async Task OnCloseAnimation(View view)
    {
        // Moves the view down by its own height, out of view; OnOpenAnimation brings it back to y
        // 0.
        var yCloseTranslation = view.Height;

        await view.TranslateToAsync(0, yCloseTranslation, _closeAnimationDuration);
    }

    private async Task OnOpenAnimation(View view)
    {
        await view.TranslateToAsync(x: 0, y: 0, length: _openAnimationDuration);
    }

    /// <summary>
    /// Timer callback; going through CloseAsync sets IsOpen false, which the two-way binding pushes
    /// back to the source.
    /// </summary>
    private void AutoCloseView()
    {
        CloseAsync().Await(ex => throw ex);
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        _timer?.Dispose();
    }

    private void SetEorUiProperties()
    {
        if (Eor == null)
        {
            return;
        }

        _toolFamily = ToolFamily.QX;

        ControlTemplate = (ControlTemplate)Resources["QxEorView"];

        var motorStatus = Eor.MotorStatus;

        // Only Ok and CalibrationOk count as healthy; any other motor status value is a fault.
        var healthStatus = motorStatus == (uint)MotorStatus.Ok || motorStatus == (uint)MotorStatus.CalibrationOk;
        HasFault = !healthStatus;
        // Colours and icons are reset first, so highlights from the previous EOR do not carry over
        // to a healthy result.
        TorqueColor = Colors.White;
        AngleColor = Colors.White;

        AngleLimitImage = string.Empty;
        TorqueLimitImage = string.Empty;

        // Limit highlighting is applied only to faulted results; a healthy result keeps white
        // values and no icons even when out of range.
        if (!HasFault)
        {
            return;
        }

        // A low check is strict and a high check is inclusive, so a value equal to the high limit
        // is flagged as high. When a value falls inside both limits, it keeps the default colour
        // and no icon.
        if (Eor.FinalAngle < Eor.AngleLowLimit)
        {
            SetAngleLimit(false);
        }
        else if (Eor.FinalAngle >= Eor.AngleHighLimit)
        {
            SetAngleLimit(true);
        }

        // With a torque low limit of 5, a high limit of 8 and a final torque of 4.9, the first
        // branch runs, giving the low colour and low icon.
        if (Eor.FinalTorque < Eor.TorqueLowLimit)
        {
            SetTorqueLimit(false);
        }
        else if (Eor.FinalTorque >= Eor.TorqueHighLimit)
        {
            SetTorqueLimit(true);
        }
    }

    /// <summary>
    /// Sets the colour and icon as a pair, so the two always agree on whether the angle is high or
    /// low.
    /// </summary>
    private void SetAngleLimit(bool isHigh)
    {
        if (isHigh)
        {
            AngleColor = _highLimitColor;
            AngleLimitImage = _highLimitIcon;
        }
        else
        {
            AngleColor = _lowLimitColor;
            AngleLimitImage = _lowLimitIcon;
        }
    }

    private void SetTorqueLimit(bool isHigh)
    {
        if (isHigh)
        {
            TorqueColor = _highLimitColor;
            TorqueLimitImage = _highLimitIcon;
        }
        else
        {
            TorqueColor = _lowLimitColor;
            TorqueLimitImage = _lowLimitIcon;
        }
    }

    /// <summary>
    /// Only the fault flag and the template are set here; the angle and torque colours and images
    /// keep whatever values they already had.
    /// </summary>
    private void SetRtsEorUiProperties()
    {
        if (RtsEor == null)
        {
            return;
        }

        _toolFamily = ToolFamily.Revolution;

        HasFault = !RtsEor.IsPassCycle;

        ControlTemplate = (ControlTemplate)Resources["RtsEorView"];
    }

    /// <summary>
    /// HasFault is not changed here, so it keeps the value left by the last QX or RTS record.
    /// </summary>
    private void SetClutchEorUiProperties()
    {
        if (ClutchEor == null)
        {
            return;
        }

        _toolFamily = ToolFamily.ClutchTool;

        ControlTemplate = (ControlTemplate)Resources["ClutchEorView"];
    }

    private void AddGestureRecognizer()
    {
        // Captured by the handler and shared across taps; while a navigation is in progress,
        // further taps are ignored.
        var isNavigating = false;

        var gestureRecognizer = new TapGestureRecognizer();
        gestureRecognizer.Tapped += async (s, e) =>
        {
            if (isNavigating)
            {
                return;
            }

            isNavigating = true;

            try
            {
                var parameters = new Dictionary<string, object>();

                // The key names the family's record; the null-forgiving operator relies on the
                // property for the last-set family still holding a value.
                switch (_toolFamily)
                {
                    case ToolFamily.QX:
                        parameters.Add("Eor", Eor!);
                        break;
                    case ToolFamily.Revolution:
                        parameters.Add("RtsEor", RtsEor!);
                        break;
                    case ToolFamily.ClutchTool:
                        parameters.Add("ClutchEor", ClutchEor!);
                        break;
                }

                // With ConfigureAwait(false), the finally block may run away from the UI thread.
                await _navigationService.NavigateAsync("ResultPage", parameters).ConfigureAwait(false);
            }
            finally
            {
                // Reset in finally so a failed navigation does not leave the view ignoring every
                // later tap.
                isNavigating = false;
            }
        };

        GestureRecognizers.Add(gestureRecognizer);
    }
}
