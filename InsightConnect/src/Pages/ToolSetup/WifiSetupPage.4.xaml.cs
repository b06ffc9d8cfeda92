/*
 * Builds the typed data bindings that tie the Wi-Fi setup page to its WifiSetupPageViewModel, with
 * one static factory for each bound value. Each factory pairs three things and wraps them in a
 * TypedBinding: a getter that reads the value off the view model, an optional setter that writes a
 * control's value back, and a list of (object, property name) pairs whose change notifications
 * make the binding read again. The bound values are the SSID validity, the CanEdit switch, the
 * navigation and security-type commands, the security and band choice lists and their selections,
 * and the password's value, error message and validity. The factories share no state, each call
 * returns a new binding, and every one expects a WifiSetupPageViewModel as its source.
 */
using System.Collections.ObjectModel;
using InsightConnect.ViewModels;
using InsightConnect.ViewModels.Revolution;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.DataConverters;
using InsightConnect.Localization;
using InsightConnect.Models;
using InsightConnect.Models.UiModels;
using InsightConnect.ViewModels.ToolSetup;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Layouts;
using Button = Microsoft.Maui.Controls.Button;
using Grid = Microsoft.Maui.Controls.Grid;
using Label = Microsoft.Maui.Controls.Label;
using Microsoft.Maui.ApplicationModel;
using System;
namespace InsightConnect.Pages.ToolSetup;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class WifiSetupPage : BasePage
{
    /// <summary>
    /// Binds the SSID's IsValid flag, reached through WifiSetting and then Ssid, as a bool that can
    /// be read and written back.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateSsidIsValidBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension)
    {
        // The setter lets a two-way binding push a control's bool into Ssid.IsValid; it walks
        // WifiSetting and Ssid on the source each time, so it always writes to whichever objects
        // are current.
        var setter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source, bool value) =>
        {
            source.WifiSetting.Ssid.IsValid = value;
        };
        // The getter returns a (value, success) tuple; success is always true here, so the binding
        // always takes the value it reads as usable.
        var getter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => (source.WifiSetting.Ssid.IsValid, true);
        // One entry for each step of the path WifiSetting.Ssid.IsValid: the binding listens on the
        // view model for "WifiSetting", on WifiSetting for "Ssid" and on Ssid for "IsValid". If
        // the view model swaps in a new WifiSetting, the first entry fires and the getter runs
        // against the new object; without the outer entries, only in-place changes to IsValid
        // would be seen.
        var handlers = new global::System.Tuple<global::System.Func<InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, object?>, string?>[]
        {
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source, "WifiSetting"),
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source.WifiSetting, "Ssid"),
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source.WifiSetting.Ssid, "IsValid") 
        };
        
        // The getter, setter and handler list are tied to WifiSetupPageViewModel as source and
        // bool as value type, so the value is read without looking the path up by name.
        var binding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, bool>(getter, setter, handlers);
        return binding;
    }

    /// <summary>
    /// Binds CanEdit as a read-write bool; CreateCanEditBinding2, 3 and 4 build the same binding,
    /// and each call returns its own instance.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateCanEditBinding1(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension)
    {
        var setter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source, bool value) =>
        {
            ((global::InsightConnect.ViewModels.BaseEditPageViewModel)source).CanEdit = value;
        };
        // CanEdit is read through a cast to BaseEditPageViewModel, so the property comes from that
        // base type; the single handler listens for "CanEdit" on the view model itself, because
        // the path has one step.
        var getter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => (((global::InsightConnect.ViewModels.BaseEditPageViewModel)source).CanEdit, true);
        var handlers = new global::System.Tuple<global::System.Func<InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, object?>, string?>[]
        {
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source, "CanEdit") 
        };
        
        var binding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, bool>(getter, setter, handlers);
        return binding;
    }

    /// <summary>
    /// Binds NavigateCommand, an IAsyncRelayCommand taking a string parameter, so a control can run
    /// navigation on the view model.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateNavigateCommandBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension)
    {
        // No setter is given, so this binding can only read the command from the view model and
        // never writes a value back to it.
        var setter = null as global::System.Action<global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand<string>>;
        // NavigateCommand is read through a cast to BasePageViewModel, so the command comes from
        // that base type; it is read again only when the view model raises a change for
        // "NavigateCommand".
        var getter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => (((global::InsightConnect.ViewModels.BasePageViewModel)source).NavigateCommand, true);
        var handlers = new global::System.Tuple<global::System.Func<InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, object?>, string?>[]
        {
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source, "NavigateCommand") 
        };
        
        var binding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand<string>>(getter, setter, handlers);
        return binding;
    }

    /// <summary>
    /// Same read-write CanEdit binding as CreateCanEditBinding1, with the same cast through
    /// BaseEditPageViewModel and a single "CanEdit" handler.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateCanEditBinding2(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension)
    {
        var setter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source, bool value) =>
        {
            ((global::InsightConnect.ViewModels.BaseEditPageViewModel)source).CanEdit = value;
        };
        var getter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => (((global::InsightConnect.ViewModels.BaseEditPageViewModel)source).CanEdit, true);
        var handlers = new global::System.Tuple<global::System.Func<InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, object?>, string?>[]
        {
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source, "CanEdit") 
        };
        
        var binding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, bool>(getter, setter, handlers);
        return binding;
    }

    /// <summary>
    /// Binds the SecurityTypes collection of TitleId items, the list the security choice is made
    /// from.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateSecurityTypesBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension)
    {
        var setter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source, global::System.Collections.ObjectModel.ObservableCollection<InsightConnect.Models.UiModels.TitleId> value) =>
        {
            // A write back replaces the whole collection on the view model instead of changing its
            // items.
            source.SecurityTypes = value;
        };
        var getter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => (source.SecurityTypes, true);
        // The binding listens only for "SecurityTypes" on the view model, so it reads again when
        // the collection object is replaced; adding or removing items is reported by the
        // ObservableCollection itself.
        var handlers = new global::System.Tuple<global::System.Func<InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, object?>, string?>[]
        {
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source, "SecurityTypes") 
        };
        
        var binding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, global::System.Collections.ObjectModel.ObservableCollection<InsightConnect.Models.UiModels.TitleId>>(getter, setter, handlers);
        return binding;
    }

    /// <summary>
    /// Binds the selected security type, a TitleId kept on WifiSetting, so a picked item can be
    /// written back into the settings.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateSecurityTypeBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension)
    {
        var setter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source, global::InsightConnect.Models.UiModels.TitleId value) =>
        {
            source.WifiSetting.SecurityType = value;
        };
        // The getter and the setter both go through WifiSetting, so a read or write uses the
        // WifiSetting the view model holds at that moment.
        var getter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => (source.WifiSetting.SecurityType, true);
        // Two handlers cover the two-step path: a new WifiSetting or a new SecurityType on the
        // current one makes the binding read again.
        var handlers = new global::System.Tuple<global::System.Func<InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, object?>, string?>[]
        {
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source, "WifiSetting"),
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source.WifiSetting, "SecurityType") 
        };
        
        var binding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, global::InsightConnect.Models.UiModels.TitleId>(getter, setter, handlers);
        return binding;
    }

    /// <summary>
    /// Binds SecurityTypeChangedCommand, an IRelayCommand taking a TitleId, so a control can report
    /// the newly chosen security type to the view model.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateSecurityTypeChangedCommandBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension)
    {
        // No setter is given, so the command can only be read from the view model, never assigned
        // from the page.
        var setter = null as global::System.Action<global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, global::CommunityToolkit.Mvvm.Input.IRelayCommand<InsightConnect.Models.UiModels.TitleId>>;
        var getter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => (source.SecurityTypeChangedCommand, true);
        var handlers = new global::System.Tuple<global::System.Func<InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, object?>, string?>[]
        {
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source, "SecurityTypeChangedCommand") 
        };
        
        var binding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, global::CommunityToolkit.Mvvm.Input.IRelayCommand<global::InsightConnect.Models.UiModels.TitleId>>(getter, setter, handlers);
        return binding;
    }

    /// <summary>
    /// Same read-write CanEdit binding as CreateCanEditBinding1, built fresh on each call.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateCanEditBinding3(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension)
    {
        var setter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source, bool value) =>
        {
            ((global::InsightConnect.ViewModels.BaseEditPageViewModel)source).CanEdit = value;
        };
        var getter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => (((global::InsightConnect.ViewModels.BaseEditPageViewModel)source).CanEdit, true);
        var handlers = new global::System.Tuple<global::System.Func<InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, object?>, string?>[]
        {
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source, "CanEdit") 
        };
        
        var binding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, bool>(getter, setter, handlers);
        return binding;
    }

    /// <summary>
    /// Binds the BandTypes collection of TitleId items, the list the band choice is made from; it
    /// works like the SecurityTypes binding, and a write back replaces the whole collection.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateBandTypesBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension)
    {
        var setter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source, global::System.Collections.ObjectModel.ObservableCollection<InsightConnect.Models.UiModels.TitleId> value) =>
        {
            source.BandTypes = value;
        };
        var getter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => (source.BandTypes, true);
        var handlers = new global::System.Tuple<global::System.Func<InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, object?>, string?>[]
        {
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source, "BandTypes") 
        };
        
        var binding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, global::System.Collections.ObjectModel.ObservableCollection<InsightConnect.Models.UiModels.TitleId>>(getter, setter, handlers);
        return binding;
    }

    /// <summary>
    /// Binds the selected band, a TitleId kept on WifiSetting, read and written through the current
    /// WifiSetting.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateBandTypeBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension)
    {
        var setter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source, global::InsightConnect.Models.UiModels.TitleId value) =>
        {
            source.WifiSetting.BandType = value;
        };
        var getter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => (source.WifiSetting.BandType, true);
        // Listening for "WifiSetting" on the view model and for "BandType" on WifiSetting means
        // both a new WifiSetting and a new selection reach the bound control.
        var handlers = new global::System.Tuple<global::System.Func<InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, object?>, string?>[]
        {
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source, "WifiSetting"),
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source.WifiSetting, "BandType") 
        };
        
        var binding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, global::InsightConnect.Models.UiModels.TitleId>(getter, setter, handlers);
        return binding;
    }

    /// <summary>
    /// Same read-write CanEdit binding as CreateCanEditBinding1, built fresh on each call.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateCanEditBinding4(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension)
    {
        var setter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source, bool value) =>
        {
            ((global::InsightConnect.ViewModels.BaseEditPageViewModel)source).CanEdit = value;
        };
        var getter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => (((global::InsightConnect.ViewModels.BaseEditPageViewModel)source).CanEdit, true);
        var handlers = new global::System.Tuple<global::System.Func<InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, object?>, string?>[]
        {
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source, "CanEdit") 
        };
        
        var binding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, bool>(getter, setter, handlers);
        return binding;
    }

    /// <summary>
    /// Binds the password text, WifiSetting.WifiPassword.Value, as a read-write string, so typed
    /// text flows back into the settings.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateWifiPasswordValueBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension)
    {
        var setter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source, string value) =>
        {
            // Each write walks WifiSetting and WifiPassword again, so the text lands in whichever
            // password object is current.
            source.WifiSetting.WifiPassword.Value = value;
        };
        var getter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => (source.WifiSetting.WifiPassword.Value, true);
        // Three handlers match the three steps of the path. For example, if WifiSetting is
        // replaced, the "WifiSetting" handler fires and the getter reads Value from the new
        // WifiSetting's WifiPassword.
        var handlers = new global::System.Tuple<global::System.Func<InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, object?>, string?>[]
        {
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source, "WifiSetting"),
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source.WifiSetting, "WifiPassword"),
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source.WifiSetting.WifiPassword, "Value") 
        };
        
        var binding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, string>(getter, setter, handlers);
        return binding;
    }

    /// <summary>
    /// Binds the password's ErrorMessage string through WifiSetting and WifiPassword; it is
    /// read-write like the other password bindings.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateWifiPasswordErrorMessageBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension)
    {
        var setter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source, string value) =>
        {
            source.WifiSetting.WifiPassword.ErrorMessage = value;
        };
        var getter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => (source.WifiSetting.WifiPassword.ErrorMessage, true);
        // The last handler listens for "ErrorMessage" on the password object, so a new message on
        // the current password reaches the page.
        var handlers = new global::System.Tuple<global::System.Func<InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, object?>, string?>[]
        {
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source, "WifiSetting"),
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source.WifiSetting, "WifiPassword"),
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source.WifiSetting.WifiPassword, "ErrorMessage") 
        };
        
        var binding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, string>(getter, setter, handlers);
        return binding;
    }

    /// <summary>
    /// Binds the password's IsValid flag through WifiSetting and WifiPassword as a read-write bool,
    /// with the same three-step listening as the SSID validity binding.
    /// </summary>
    internal static global::Microsoft.Maui.Controls.BindingBase CreateWifiPasswordIsValidBinding(global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension)
    {
        var setter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source, bool value) =>
        {
            source.WifiSetting.WifiPassword.IsValid = value;
        };
        // Success is always reported as true, so whatever IsValid holds is passed to the target
        // property.
        var getter = static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => (source.WifiSetting.WifiPassword.IsValid, true);
        var handlers = new global::System.Tuple<global::System.Func<InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, object?>, string?>[]
        {
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source, "WifiSetting"),
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source.WifiSetting, "WifiPassword"),
            new (static (global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel source) => source.WifiSetting.WifiPassword, "IsValid") 
        };
        
        var binding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::InsightConnect.ViewModels.ToolSetup.WifiSetupPageViewModel, bool>(getter, setter, handlers);
        return binding;
    }
}
