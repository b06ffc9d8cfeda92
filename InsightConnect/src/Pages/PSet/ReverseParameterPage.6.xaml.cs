/*
 * Code-behind that sets a ReverseParameterPageViewModel as the page's binding context, runs its
 * shift-down-point command once on open, and widens a grid row when the view model later reports a
 * MaxValue change.
 */
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Constants;
using InsightConnect.ViewModels.PSet;
using Metal.Resources;
using System.ComponentModel;
using Platform = InsightConnect.Constants.PlatformUtils;

namespace InsightConnect.Pages.PSet
{
    public partial class ReverseParameterPage
    {
        public ReverseParameterPage(ReverseParameterPageViewModel vm)
        {
            InitializeComponent();

            // This must come before the setup call, which reads BindingContext and does nothing if
            // it is not this view model.
            BindingContext = vm;

            SetupShiftDownPointStepper();
        }

        /// <summary>
        /// Sets up the shift down point stepper
        /// </summary>
        private void SetupShiftDownPointStepper()
        {
            if (BindingContext is not ReverseParameterPageViewModel vm)
                return;

            if (vm.ShiftDownPointChangedCommand is null)
                return;

            // The handler is subscribed before the command runs, so a MaxValue change raised by
            // that first run is already handled.
            vm.PropertyChanged += OnShiftDownPointValueChanged;

            // Force the shift down point calculation now
            if (vm.ShiftDownPointChangedCommand.CanExecute(null))
                vm.ShiftDownPointChangedCommand.Execute(null);
        }

        /// <summary>
        /// Runs when the shift down point value is changed.
        /// </summary>
        private void OnShiftDownPointValueChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is not ReverseParameterPageViewModel vm)
                return;

            // nameof yields just "MaxValue", so any view model property of that name passes this
            // check; on small Android hardware devices the row keeps its height.
            if (e.PropertyName != nameof(vm.SdPointRange.MaxValue) || Platform.IsAndroidSmallHardwareDevice())
                return;

            if (StackLayoutStepper is null)
                return;

            // A Star height lets the row fill the remaining grid space.
            rowShiftDownPoint.Height = GridLength.Star;
        }
    }
}
