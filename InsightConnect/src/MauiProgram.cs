using CommunityToolkit.Maui;
#if WINDOWS
using Microsoft.UI.Xaml.Controls;
#endif
using Sentry;
using Sentry.Maui;
using InsightConnect.Common.Utils;
using InsightConnect.Controls;
using InsightConnect.Interfaces.Services;
using InsightConnect.Services;
using Microsoft.Maui.LifecycleEvents;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Controls.Handlers.Items;

namespace InsightConnect;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        // The logger is set up before the builder exists so that startup work can already write to
        // the log.
        ConfigureLoggerService.ConfigureLogger();

        var builder = MauiApp.CreateBuilder();

        builder
            .UseMauiApp<App>()
            .ConfigurePages()
            .ConfigureViewModels()
            .ConfigureServices()
            .ConfigureCommunications()
            .ConfigureDataServices()
            .ConfigureCommon()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("Roboto-Regular.ttf", "RobotoRegular");
                fonts.AddFont("Roboto-Medium.ttf", "RobotoMedium");
                fonts.AddFont("Roboto-Bold.ttf", "RobotoBold");
                fonts.AddFont("Roboto-Black.ttf", "RobotoBlack");
                fonts.AddFont("Roboto-MediumItalic.ttf", "Italic");
            })
            .ConfigureEssentials(essentials =>
            {
                essentials.UseVersionTracking();
            });

        // Popups cannot be closed by tapping outside them unless a popup overrides these defaults.
        builder.UseMauiCommunityToolkit(options =>
        {
            options.SetPopupOptionsDefaults(new DefaultPopupOptionsSettings 
            {
                CanBeDismissedByTappingOutsideOfPopup = false,
                PageOverlayColor = Colors.Black.WithAlpha(0.5f),
                Shadow = null,
                Shape = null
            });

            options.SetPopupDefaults(new DefaultPopupSettings 
            {
                CanBeDismissedByTappingOutsideOfPopup = false,
                BackgroundColor = Colors.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = 10,
                Padding = 0
            });

            options.SetShouldEnableSnackbarOnWindows(true);
        });

        builder.UseSentry(options => {
            // The DSN is the only required setting.
            options.Dsn = "https://examplepublickey@o0.ingest.sentry.io/0";
            // Use the following two options to capture breadcrumbs based on user interaction:
            options.IncludeTextInBreadcrumbs = true;
            options.IncludeTitleInBreadcrumbs = true;
            options.IncludeBackgroundingStateInBreadcrumbs = true;
            options.ConfigureScope(scope => {
                // The scope callback resolves the file service through ServicesProvider.Current,
                // which has to be ready by the time Sentry configures its scope.
                var fileService = ServicesProvider.Current.GetService<IFileService>();
                var logFile = fileService.GetFileDetails("InsightConnectLog").FirstOrDefault();
                // When no file matches, FirstOrDefault yields null and the attachment path passed
                // on is null as well.
                scope.AddAttachment(logFile?.FilePath, AttachmentType.Default, "text/plain");
            });
        });

        builder.ConfigureLifecycleEvents(AppLifeCycleService.ConfigureEvents);
        // Handler mappings are registered before Build so they apply to every control the app
        // creates.
        CustomHandlers();
        var app = builder.Build();

        // This runs after Build so the helper receives the final service provider.
        ServiceProviderHelper.Initialize(app.Services);

        return app;
    }

    private static void CustomHandlers()
    {
        CustomSwitch.CustomizeSwitchControl();
        CustomEntry.InitialiseCustomEntry();
        CustomPicker.InitialiseCustomPicker();
        CustomSearchBar.CustomizeSearchBarControl();

#if WINDOWS
        // Mapper.Add places the mapping under its own key, while AppendToMapping below runs after
        // the existing mapping for that key.
        ToolbarHandler.Mapper.Add("FixPlacement", (handler, view) =>
        {
            handler.PlatformView.DefaultLabelPosition = CommandBarDefaultLabelPosition.Right;
        });

        // Fix for extra width and height that scroll bar frame adds to collection view (Category tab)
        CollectionViewHandler.Mapper.AppendToMapping("FixScrollbarOverlay", (handler, view) =>
        {
            // Each pass moves 16 points from the right margin into the right padding, so a margin
            // of 0 becomes -16 and padding 0 becomes 16; the outer width stays the same.
            var pointsToResizeView = 16;

            // Only a CollectionView hosted directly in a RefreshView gets its parent adjusted;
            // other parents are left alone.
            if (view.Parent is RefreshView refreshView)
            {
                refreshView.Margin = new Thickness
                (  
                    left: refreshView.Margin.Left, 
                    top: refreshView.Margin.Top,
                    right: refreshView.Margin.Right - pointsToResizeView,
                    bottom: refreshView.Margin.Bottom
                );

                refreshView.Padding = new Thickness
                (
                    left: refreshView.Padding.Left,
                    top: refreshView.Padding.Top,
                    right: refreshView.Padding.Right + pointsToResizeView, 
                    bottom: refreshView.Padding.Bottom
                );
            }

            // The offsets are relative to the current values, so if this mapping runs again for
            // the same view the shift adds up each time.
            handler.PlatformView.Margin = new Microsoft.UI.Xaml.Thickness
            (
                left: handler.PlatformView.Margin.Left,
                top: handler.PlatformView.Margin.Top,
                right: handler.PlatformView.Margin.Right - pointsToResizeView,
                bottom: handler.PlatformView.Margin.Bottom
            );

            handler.PlatformView.Padding = new Microsoft.UI.Xaml.Thickness
            (
                left: handler.PlatformView.Padding.Left,
                top: handler.PlatformView.Padding.Top,
                right:handler.PlatformView.Padding.Right + pointsToResizeView,
                bottom: handler.PlatformView.Padding.Bottom
            );
        });
#endif
    }
}
