/*
 * Passes page lifecycle, navigation, back-button and Shell query events on to the page's
 * BindingContext whenever it is a BasePageViewModel, and does nothing extra otherwise. The
 * navigated-to and navigated-from callbacks are filtered so they fire only between two BasePage
 * instances.
 */
using InsightConnect.ViewModels;

namespace InsightConnect.Pages
{
    public class BasePage : ContentPage, IQueryAttributable
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (BindingContext is BasePageViewModel viewModel) viewModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (BindingContext is BasePageViewModel viewModel) viewModel.OnDisappearing();
        }

        protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
        {
            // When the destination is not a BasePage, both the base handler and the view model
            // callback are skipped.
            if (args.DestinationPage is BasePage)
            {
                base.OnNavigatedFrom(args);
                
                if (BindingContext is BasePageViewModel viewModel) viewModel.OnNavigatedFrom();
            }
        }

        protected override void OnNavigatedTo(NavigatedToEventArgs args)
        {
            if (args.PreviousPage is BasePage)
            {
                base.OnNavigatedTo(args);
                
                if (BindingContext is BasePageViewModel viewModel) viewModel.OnNavigatedTo();
            }
        }
        
        protected override void OnNavigatingFrom(NavigatingFromEventArgs args)
        {
            base.OnNavigatingFrom(args);
            
            if (BindingContext is BasePageViewModel viewModel) viewModel.OnNavigatingFrom();
        }

        protected override bool OnBackButtonPressed()
        {
            // The view model's result alone decides whether the back press counts as handled.
            if (BindingContext is BasePageViewModel viewModel) return viewModel.OnBackButtonPressed();
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Shell delivers query parameters here through IQueryAttributable, and they are dropped
        /// unless a BasePageViewModel is bound.
        /// </summary>
        public void ApplyQueryAttributes(IDictionary<string, object> query)
        {
            if (BindingContext is BasePageViewModel viewModel) viewModel.ApplyQueryAttributes(query);
        }
    }
}
