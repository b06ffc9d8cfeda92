/*
 * Keeps the app's dependency-injection container in a static property so code without constructor
 * injection can resolve services; Initialize must run before GetService.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace InsightConnect.Common.Utils;

public static class ServiceProviderHelper
{
    public static IServiceProvider Services { get; private set; }

    public static void Initialize(IServiceProvider serviceProvider)
    {
        Services = serviceProvider;
    }

    public static T GetService<T>()
    {
        // Gives null or default when T is not registered.
        return Services.GetService<T>();
    }
}
