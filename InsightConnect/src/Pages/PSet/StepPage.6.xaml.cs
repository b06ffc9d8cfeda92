/*
 * Builds the MAUI data bindings that StepPage controls use for the free-speed and shift-down-speed
 * fields, their allowed ranges, the edit and prevailing-step flags, and the torque unit. Each
 * method returns a new Binding whose string path is resolved against the control's BindingContext
 * only when the binding is applied. Because paths are plain strings, renaming a view-model
 * property breaks its binding silently at runtime instead of failing to compile.
 */
using InsightConnect.Localization;
using InsightConnect.Models.UiModels;
using InsightConnect.Services;
using InsightConnect.ViewModels;
using InsightConnect.ViewModels.PSet;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Models.Entities;
using InsightConnect.Models.UiModels.Events;
using InsightConnect.Services.Core;
using Microsoft.Maui.Controls;
using InsightConnect.Converters;
using Microsoft.Extensions.DependencyInjection;
using Sentry;

namespace InsightConnect.Pages.PSet
{
    public partial class StepPage
    {
        /// <summary>
        /// Binds to the nested Value, so the target updates when Value or any object along
        /// StepUiModel.FreeSpeed raises a change; compare with the whole-object binding below.
        /// </summary>
        internal static BindingBase CreateFreeSpeedValueBinding()
        {
            return new Binding("StepUiModel.FreeSpeed.Value");
        }

        /// <summary>
        /// Same path as the overload above, with the supplied converter applied in both directions
        /// of the binding.
        /// </summary>
        internal static BindingBase CreateFreeSpeedValueBinding(IValueConverter converter)
        {
            return new Binding("StepUiModel.FreeSpeed.Value", converter: converter);
        }

        internal static BindingBase CreateFreeSpeedBinding()
        {
            return new Binding("StepUiModel.FreeSpeed");
        }

        /// <summary>
        /// These range paths start from the context itself, not from StepUiModel, so the range
        /// lives beside the step model.
        /// </summary>
        internal static BindingBase CreateFreeSpeedMinValueBinding()
        {
            return new Binding("FreeSpeedRange.MinValue");
        }

        internal static BindingBase CreateFreeSpeedMaxValueBinding()
        {
            return new Binding("FreeSpeedRange.MaxValue");
        }

        internal static BindingBase CreateFreeSpeedChangedCommandBinding()
        {
            // OneWay means the command only flows from source to target; the control never writes
            // a command back.
            return new Binding("FreeSpeedChangedCommand", BindingMode.OneWay);
        }

        internal static BindingBase CreateIsPrevailingStep2Binding()
        {
            return new Binding("IsPrevailingStep2");
        }

        internal static BindingBase CreateCanEditBinding()
        {
            return new Binding("CanEdit");
        }

        internal static BindingBase CreateShiftDownSpeedValueBinding()
        {
            return new Binding("StepUiModel.ShiftDownSpeed.Value");
        }

        internal static BindingBase CreateShiftDownSpeedValueBinding(IValueConverter converter)
        {
            return new Binding("StepUiModel.ShiftDownSpeed.Value", converter: converter);
        }

        internal static BindingBase CreateShiftDownSpeedBinding()
        {
            return new Binding("StepUiModel.ShiftDownSpeed");
        }

        /// <summary>
        /// The Sd prefix pairs these limits with ShiftDownSpeed, just as FreeSpeedRange pairs with
        /// FreeSpeed.
        /// </summary>
        internal static BindingBase CreateShiftDownSpeedMinValueBinding()
        {
            return new Binding("SdSpeedRange.MinValue");
        }

        internal static BindingBase CreateShiftDownSpeedMaxValueBinding()
        {
            return new Binding("SdSpeedRange.MaxValue");
        }

        internal static BindingBase CreateTorqueUnitBinding()
        {
            return new Binding("TorqueUnit");
        }
    }
}
