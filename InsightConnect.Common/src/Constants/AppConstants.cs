/*
 * Holds compile-time settings shared across the app: the default passcode prompt and language,
 * help and support links, contact details, the Sentry DSN used for error reporting, and the text
 * formats for MAC addresses, dates and timestamps. Because these are const, each value is copied
 * into calling assemblies when they are built, so changing one means rebuilding those callers too.
 */
namespace InsightConnect.Common.Constants;

public static class AppConstants
{
    public const bool DefaultPasscodePopup = true;
    public const string DefaultLanguageCode = "en";
    public const string AppMoreInfoUrl = "https://powertools.vendor.example/en-in/cordless-precision-fastening-systems";
    public const string TermsUrl = @"https://www.vendor.example/en-in/terms";
    public const string PrivacyPolicyUrl = @"https://www.vendor.example/en-in/terms";
    public const string TecnicalSupportNumber = "1-800-555-0100";
    public const string CustomerServiceMailId = @"techsupport@vendor.example";
    public const string DriversUrl = "https://toolhelp.vendor.example/hc/en-us/articles/Get-Windows-Drivers";
    public const string ToolsHelpUrl = "https://toolhelp.vendor.example/hc/en-usa";
    public const string SentryDsn = @"https://YOUR_SENTRY_PUBLIC_KEY@YOUR_SENTRY_ORG.ingest.us.sentry.io/YOUR_SENTRY_PROJECT_ID";
    public const string MacAddressSeparator = ":";
    /// <summary>
    /// Day first, two-digit year, 12-hour clock with an AM/PM designator taken from the current
    /// culture.
    /// </summary>
    public const string DateTimeFormat = "dd/MM/yy hh:mm:ss tt";
    public const string DateFormat = "dd/MM/yyyy";
}
