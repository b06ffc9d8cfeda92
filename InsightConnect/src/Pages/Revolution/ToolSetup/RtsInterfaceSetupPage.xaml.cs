/*
 * Code-behind for a XAML page; the constructor only loads the markup, with no other logic.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using InsightConnect.Services;
using InsightConnect.ViewModels.Revolution.ToolSetup;
using UiModels = InsightConnect.Models.UiModels;

namespace InsightConnect.Pages.Revolution.ToolSetup;

/// <summary>
/// The RTS Tool Interface Setup page.
/// </summary>
public partial class RtsInterfaceSetupPage
{
    public RtsInterfaceSetupPage()
    {
        // Must run first in the constructor, because elements named in the XAML are unset until it
        // loads the markup.
        InitializeComponent();
    }
}
