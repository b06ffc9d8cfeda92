/*
 * Builds a result view in code, made of status labels, a target card and a second card, with every
 * displayed value and colour bound by property path rather than set directly. Colours pass through
 * converters supplied by the caller, and the three images take their binding context from a
 * separate source object. The constructor only loads the page's XAML.
 */
using InsightConnect.Localization;
using InsightConnect.ViewModels.Utilities;

namespace InsightConnect.Pages.Utilities
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class ResultPage : BasePage
    {
        public ResultPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Paths are relative, so they resolve against whatever binding context the returned layout
        /// inherits, normally the page's ResultPageViewModel once attached. nameof keeps each path
        /// string in step if a view model property is renamed.
        /// </summary>
        private View CreateResultView(IValueConverter eorConverter, IValueConverter colorConverter, object imageSource)
        {
            var cycleStatusLabel = new Label();
            // Both status labels bind their colour to Eor through the same converter, so they
            // always switch colour together.
            cycleStatusLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(ResultPageViewModel.Eor), converter: eorConverter));
            cycleStatusLabel.SetBinding(Label.TextProperty, new Binding(nameof(ResultPageViewModel.CycleStatus)));

            var batchStatusLabel = new Label();
            batchStatusLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(ResultPageViewModel.Eor), converter: eorConverter));
            batchStatusLabel.SetBinding(Label.TextProperty, new Binding(nameof(ResultPageViewModel.BatchStatus)));

            var stepLabel = new Label();
            stepLabel.SetBinding(Label.TextProperty, new Binding(nameof(ResultPageViewModel.Step)));

            var targetTitleLabel = new Label();
            targetTitleLabel.SetBinding(Label.TextProperty, new Binding(nameof(ResultPageViewModel.TargetTitle)));

            var targetStatusLabel = new Label();
            targetStatusLabel.SetBinding(Label.TextProperty, new Binding(nameof(ResultPageViewModel.TargetStatus)));

            var finalTargetValueLabel = new Label();
            finalTargetValueLabel.SetBinding(Label.TextProperty, new Binding(nameof(ResultPageViewModel.FinalTargetValue)));

            var targetHighValueLabel = new Label();
            targetHighValueLabel.SetBinding(Label.TextProperty, new Binding(nameof(ResultPageViewModel.TargetHighValue)));
            // The high and low labels each take their own colour property through colorConverter,
            // independent of the card background.
            targetHighValueLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(ResultPageViewModel.TargetHighColor), converter: colorConverter));

            var highImage = new Image();
            // Path nameof(BindingContext) is the string "BindingContext" read from imageSource.
            // Each image's binding context therefore follows imageSource's context and changes
            // when it does.
            highImage.SetBinding(BindableObject.BindingContextProperty, new Binding(nameof(BindingContext), source: imageSource));

            var targetValueLabel = new Label();
            targetValueLabel.SetBinding(Label.TextProperty, new Binding(nameof(ResultPageViewModel.TargetValue)));

            var targetImage = new Image();
            targetImage.SetBinding(BindableObject.BindingContextProperty, new Binding(nameof(BindingContext), source: imageSource));

            var targetLowValueLabel = new Label();
            targetLowValueLabel.SetBinding(Label.TextProperty, new Binding(nameof(ResultPageViewModel.TargetLowValue)));
            targetLowValueLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(ResultPageViewModel.TargetLowColor), converter: colorConverter));

            var lowImage = new Image();
            lowImage.SetBinding(BindableObject.BindingContextProperty, new Binding(nameof(BindingContext), source: imageSource));

            // Children render top to bottom in list order: title and status first, then the final
            // value, then each bound value with its image.
            var targetCard = new Border
            {
                Content = new VerticalStackLayout
                {
                    Children =
                    {
                        targetTitleLabel,
                        targetStatusLabel,
                        finalTargetValueLabel,
                        targetHighValueLabel,
                        highImage,
                        targetValueLabel,
                        targetImage,
                        targetLowValueLabel,
                        lowImage
                    }
                }
            };
            targetCard.SetBinding(VisualElement.BackgroundColorProperty, new Binding(nameof(ResultPageViewModel.TargetCardColor), converter: colorConverter));

            // This card has no content; only its background colour is bound.
            var nonTargetCard = new Border();
            nonTargetCard.SetBinding(VisualElement.BackgroundColorProperty, new Binding(nameof(ResultPageViewModel.NonTargetCardColor), converter: colorConverter));

            // Child order here sets the on-screen order, with the status lines above both cards.
            return new VerticalStackLayout
            {
                Children =
                {
                    cycleStatusLabel,
                    batchStatusLabel,
                    stepLabel,
                    targetCard,
                    nonTargetCard
                }
            };
        }
    }
}
