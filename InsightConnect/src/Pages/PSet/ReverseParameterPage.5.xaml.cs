using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.Messaging;
using InsightConnect.Localization;
using InsightConnect.Messages;
using InsightConnect.ViewModels.PSet;

namespace InsightConnect.Pages.PSet;

/// <summary>
/// Represents the page for configuring reverse parameter settings in a PSet step.
/// </summary>
public partial class ReverseParameterPage : BasePage<ReverseParameterPageViewModel>
{
    /// <summary>
    /// Subscribes to messenger messages at construction so the entry and error state respond for
    /// the page's lifetime; WeakReferenceMessenger holds the page weakly, so no explicit unregister
    /// is needed here.
    /// </summary>
    public ReverseParameterPage()
    {
        InitializeComponent();

        // Register for min/max error state updates from the view model.
        WeakReferenceMessenger.Default.Register<MinMaxErrorMessage>(this, (r, m) => { ViewModel.MinMaxErrorMessage(); });
        // Clearing writes straight to the editor's Text rather than through the view model.
        WeakReferenceMessenger.Default.Register<ClearEntryEditorContentMessage>(this,
            (r, m) => { ReverseParameterEntryEditor.Text = string.Empty; });
    }
}
