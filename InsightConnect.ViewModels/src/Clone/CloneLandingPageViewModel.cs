/*
 * Lets the user pick backup or restore, and sends each choice to its page by name through the base
 * class's NavigationService. It keeps no state of its own.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Logger;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.Services;

namespace InsightConnect.ViewModels.Clone;

public partial class CloneLandingPageViewModel : BasePageViewModel
{
    /// <summary>
    /// All services go straight to the base class, which exposes them.
    /// </summary>
    public CloneLandingPageViewModel(
        INavigationService navigationService,
        ICommunicator communicator,
        IAlertService alertService,
        IAppLogger appLogger,
        ILocalizationService localizationService)
        : base(navigationService, communicator, alertService, appLogger, localizationService) { }

    /// <summary>
    /// The toolkit generates a BackupSelectedCommand property from this method for the view to
    /// bind.
    /// </summary>
    [RelayCommand]
    private async Task BackupSelected()
    {
        await NavigationService.NavigateAsync("BackupPage", true);
    }

    /// <summary>
    /// Generates RestoreSelectedCommand, which works the same way for the restore page.
    /// </summary>
    [RelayCommand]
    private async Task RestoreSelected()
    {
        await NavigationService.NavigateAsync("RestorePage", true);
    }
}
