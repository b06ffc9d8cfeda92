using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace InsightConnect.Localization
{
    /// <summary>
    /// <c>{loc:Translate Key}</c>: binds to the resource string <see cref="Text"/> names, so the text follows
    /// <see cref="LocalizationResourceManager.CurrentCulture"/>. Needs no service provider.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        /// <summary>The resource key.</summary>
        public string Text { get; set; }

        public string StringFormat { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
            => new Binding($"[{Text}]", BindingMode.OneWay, source: LocalizationResourceManager.Current, stringFormat: StringFormat);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
