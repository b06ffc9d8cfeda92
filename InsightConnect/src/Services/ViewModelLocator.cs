/*
 * Provides an attached property holding a view model Type. Setting it resolves that type from the
 * app's dependency-injection container, through IPlatformApplication.Current, and assigns the
 * result as the element's BindingContext.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace InsightConnect.Services
{
    public static class ServicesProvider
    {
        public static IServiceProvider Current => IPlatformApplication.Current.Services;

        public static TService GetService<TService>() => Current.GetService<TService>();
    }

    public static class ViewModelLocator
    {
        public static readonly BindableProperty BindingContextProperty =
            BindableProperty.CreateAttached("BindingContext", typeof(Type), typeof(ViewModelLocator), null,
                BindingMode.OneWay, null, OnSetBindingContextChanged);

        public static Type GetBindingContext(BindableObject bindable)
            => (Type)bindable.GetValue(BindingContextProperty);

        public static void SetBindingContext(BindableObject bindable, Type value)
            => bindable.SetValue(BindingContextProperty, value);

        /// <summary>
        /// If the type is not registered, GetService returns null and the element is left with no
        /// BindingContext.
        /// </summary>
        private static void OnSetBindingContextChanged(BindableObject bindable, object oldValue, object newValue)
            => bindable.BindingContext = ServicesProvider.Current.GetService((Type)newValue);
    }
}
