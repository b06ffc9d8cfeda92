/*
 * Builds the strongly typed data bindings that the result page's markup uses to show values from
 * its ResultPageViewModel, with each static method turning one markup binding extension into a
 * TypedBinding for a single property path. Every binding reads through a getter lambda, writes
 * back through a setter lambda, and follows a list of (object selector, property name) pairs that
 * name the PropertyChanged notifications that make it read again. Paths through RtsEor listen on
 * both the view model and the RtsEor object, so replacing RtsEor or changing one of its fields
 * both refresh the target. The properties reached here are cycle and batch status, a fault text,
 * the clutch result record and a set of visibility flags. None of the methods keeps state, and
 * each call returns a new binding object.
 */
namespace InsightConnect.Pages.Utilities {
    [global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute(@"Pages\Utilities\ResultPage.xaml")]
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen, Version=10.0.0.0, Culture=neutral, PublicKeyToken=null", "10.0.0.0")]
    [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.Data.INotifyPropertyChanged")]
    [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.InsightConnectVtableClasses.InsightConnect_Pages_Revolution_TorqueEstimator_EstimatorPsetPageWinRTTypeDetails))]
    public partial class ResultPage : global::InsightConnect.Pages.BasePage {
        
        /// <summary>
        /// Binds RtsEor.TorqueLevel as a byte. The getter returns (value, true), where true tells
        /// the binding a value was found. The handler list has two entries: the first watches the
        /// view model for "RtsEor", and the second watches the current RtsEor for "TorqueLevel".
        /// For example, if a new RtsEor with TorqueLevel 37 is assigned and the view model raises
        /// PropertyChanged("RtsEor"), the binding reads 37 and moves its second subscription to the
        /// new object. If the target is two-way and the user sets 40, the setter writes
        /// source.RtsEor.TorqueLevel = 40.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase su(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) => new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, byte>(
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => (source.RtsEor.TorqueLevel, true),
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source, byte value) => source.RtsEor.TorqueLevel = value,
            new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>[] {
                new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>(static (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => source, "RtsEor"),
                new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>(static (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => source.RtsEor, "TorqueLevel")
            }
        );
        /// <summary>
        /// Uses the same two-level pattern as su, but for RtsEor.FlushLevel, also a byte, so the
        /// setter can only write values from 0 to 255. A change to FlushLevel on the RtsEor object,
        /// or a swap of RtsEor itself, triggers a fresh read.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase sv(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) => new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, byte>(
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => (source.RtsEor.FlushLevel, true),
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source, byte value) => source.RtsEor.FlushLevel = value,
            new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>[] {
                new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>(static (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => source, "RtsEor"),
                new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>(static (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => source.RtsEor, "FlushLevel")
            }
        );
        /// <summary>
        /// Binds RtsEor.PsetNumber. tb builds an identical binding, and because each method creates
        /// a new TypedBinding, the two markup places that use them hold separate instances with
        /// their own subscriptions.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase sw(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) => new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, byte>(
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => (source.RtsEor.PsetNumber, true),
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source, byte value) => source.RtsEor.PsetNumber = value,
            new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>[] {
                new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>(static (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => source, "RtsEor"),
                new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>(static (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => source.RtsEor, "PsetNumber")
            }
        );
        /// <summary>
        /// Binds BatchStatus directly on the view model, so a single handler entry for
        /// "BatchStatus" is enough. The setter writes a string straight back to that property.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase sx(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) => new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, string>(
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => (source.BatchStatus, true),
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source, string value) => source.BatchStatus = value,
            new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>[] {
                new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>(static (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => source, "BatchStatus")
            }
        );
        /// <summary>
        /// Unlike the expression-bodied methods, this one keeps the binding in a local variable so
        /// it can copy the extension's Converter onto it before returning it.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase sy(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) {
            // Reads RtsEor.IsPassCycle as a bool. It watches "RtsEor" on the view model and
            // "IsPassCycle" on the RtsEor object, so either change makes the binding read again.
            global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, bool> typedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, bool>(
                (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => (source.RtsEor.IsPassCycle, true),
                (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source, bool value) => source.RtsEor.IsPassCycle = value,
                new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>[] {
                    new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>(static (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => source, "RtsEor"),
                    new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>(static (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => source.RtsEor, "IsPassCycle")
                }
            );
            ((global::Microsoft.Maui.Controls.Internals.TypedBindingBase)typedBinding).Converter = @extension.Converter;
            // The converter is set before the binding is handed back, so the first value pushed to
            // the target already passes through whatever converter the markup named for this
            // element.
            return typedBinding;
        }
        /// <summary>
        /// Binds the Fault1 string on the view model with one handler entry. No converter is copied
        /// here, so the target gets the string as the view model holds it.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase sz(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) => new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, string>(
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => (source.Fault1, true),
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source, string value) => source.Fault1 = value,
            new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>[] {
                new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>(static (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => source, "Fault1")
            }
        );
        /// <summary>
        /// Binds RtsEor.IsFullPower as a bool through the same two-step path as IsPassCycle. It
        /// copies no converter, so the target receives the plain true or false.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase ta(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) => new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, bool>(
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => (source.RtsEor.IsFullPower, true),
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source, bool value) => source.RtsEor.IsFullPower = value,
            new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>[] {
                new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>(static (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => source, "RtsEor"),
                new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>(static (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => source.RtsEor, "IsFullPower")
            }
        );
        /// <summary>
        /// Builds the same binding as sw for RtsEor.PsetNumber, so two separate markup bindings can
        /// show the same number. Each refreshes when RtsEor or its PsetNumber changes.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase tb(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) => new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, byte>(
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => (source.RtsEor.PsetNumber, true),
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source, byte value) => source.RtsEor.PsetNumber = value,
            new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>[] {
                new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>(static (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => source, "RtsEor"),
                new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>(static (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => source.RtsEor, "PsetNumber")
            }
        );
        /// <summary>
        /// Binds the whole ClutchEor object rather than one of its fields. It copies the markup's
        /// converter, so the target can receive a value derived from that object.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase tc(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) {
            // ClutchEor is reached through a cast to BasePageViewModel, since the property belongs
            // to that base type. The only handler watches the view model for "ClutchEor". The
            // binding therefore re-reads when the property is assigned a new object, but not when
            // a field inside the existing ClutchEor changes.
            global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, global::InsightConnect.Models.PageParsers.ClutchTool.ClutchEor> typedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, global::InsightConnect.Models.PageParsers.ClutchTool.ClutchEor>(
                (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => (((global::InsightConnect.ViewModels.BasePageViewModel)source).ClutchEor, true),
                (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source, global::InsightConnect.Models.PageParsers.ClutchTool.ClutchEor value) => ((global::InsightConnect.ViewModels.BasePageViewModel)source).ClutchEor = value,
                new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>[] {
                    new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>(static (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => source, "ClutchEor")
                }
            );
            ((global::Microsoft.Maui.Controls.Internals.TypedBindingBase)typedBinding).Converter = @extension.Converter;
            // The binding is returned with its converter in place, as in sy.
            return typedBinding;
        }
        /// <summary>
        /// Binds CycleStatus directly on the view model as a string, with a single "CycleStatus"
        /// handler. The setter writes the target's string back unchanged.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase td(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) => new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, string>(
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => (source.CycleStatus, true),
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source, string value) => source.CycleStatus = value,
            new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>[] {
                new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>(static (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => source, "CycleStatus")
            }
        );
        /// <summary>
        /// Builds the same ClutchEor path as tc, including the copied converter. Because the
        /// converter comes from this call's own extension, the markup can pair the same source with
        /// a different converter on another element.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase te(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) {
            global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, global::InsightConnect.Models.PageParsers.ClutchTool.ClutchEor> typedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, global::InsightConnect.Models.PageParsers.ClutchTool.ClutchEor>(
                (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => (((global::InsightConnect.ViewModels.BasePageViewModel)source).ClutchEor, true),
                (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source, global::InsightConnect.Models.PageParsers.ClutchTool.ClutchEor value) => ((global::InsightConnect.ViewModels.BasePageViewModel)source).ClutchEor = value,
                new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>[] {
                    new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>(static (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => source, "ClutchEor")
                }
            );
            ((global::Microsoft.Maui.Controls.Internals.TypedBindingBase)typedBinding).Converter = @extension.Converter;
            // The converter attached here is whichever one this extension carried, so it can
            // differ from the one used with tc even though the source path is identical.
            return typedBinding;
        }
        /// <summary>
        /// Binds IsViewVisible. Like the other visibility flags below it, it reads a bool straight
        /// off the view model and refreshes on PropertyChanged("IsViewVisible").
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase tf(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) => new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, bool>(
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => (source.IsViewVisible, true),
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source, bool value) => source.IsViewVisible = value,
            new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>[] {
                new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>(static (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => source, "IsViewVisible")
            }
        );
        /// <summary>
        /// Binds IsQxViewVisible with a single handler entry. The target updates when that flag is
        /// set on the view model and its change notification is raised.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase tg(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) => new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, bool>(
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => (source.IsQxViewVisible, true),
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source, bool value) => source.IsQxViewVisible = value,
            new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>[] {
                new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>(static (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => source, "IsQxViewVisible")
            }
        );
        /// <summary>
        /// Binds IsRtsViewVisible directly on the view model. It does not depend on RtsEor, so this
        /// flag and the RtsEor data refresh through separate notifications.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase th(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) => new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, bool>(
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => (source.IsRtsViewVisible, true),
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source, bool value) => source.IsRtsViewVisible = value,
            new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>[] {
                new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>(static (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => source, "IsRtsViewVisible")
            }
        );
        /// <summary>
        /// Binds IsClutchViewVisible, the last of the visibility flags. As with the others, no
        /// converter is copied, so the target receives the bool unchanged and a two-way target
        /// writes it straight back.
        /// </summary>
        internal static global::Microsoft.Maui.Controls.BindingBase ti(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension) => new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, bool>(
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => (source.IsClutchViewVisible, true),
            (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source, bool value) => source.IsClutchViewVisible = value,
            new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>[] {
                new global::System.Tuple<global::System.Func<global::InsightConnect.ViewModels.Utilities.ResultPageViewModel, object?>, string?>(static (global::InsightConnect.ViewModels.Utilities.ResultPageViewModel source) => source, "IsClutchViewVisible")
            }
        );
    }
}
