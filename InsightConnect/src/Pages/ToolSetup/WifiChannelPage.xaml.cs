/*
 * A MAUI page built on BasePage whose constructor only loads its XAML layout.
 */
using System.CodeDom.Compiler;
using InsightConnect.Models.UiModels;
using InsightConnect.ViewModels.ToolSetup;
using InsightConnect.Views;
using Microsoft.Maui.Controls;

namespace InsightConnect.Pages.ToolSetup;

public partial class WifiChannelPage : BasePage
{
    public WifiChannelPage()
    {
        // Named XAML elements exist only after this call.
        InitializeComponent();
    }
}
