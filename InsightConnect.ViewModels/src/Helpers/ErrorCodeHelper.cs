using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Database;

namespace InsightConnect.ViewModels.Helpers;

/// <summary>
/// The tool error codes, taken from the Tool_ErrorCode_{type}_{code} text keys. A code reads
/// "{type}-{code}" as ToolLogPageViewModel builds it from a log's fault type and fault code, for
/// example Tool_ErrorCode_A_10 is "A-10". QX uses the plain keys, Revolution the Rts_ ones; keys
/// that name no type and code (Tool_ErrorCode_UartError …) are not codes.
/// </summary>
public partial class ErrorCodeHelper
{
    private readonly ILocalizationService _localizationService;

    public ErrorCodeHelper(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    /// <summary>
    /// The codes of the family with their texts in the given culture (the current one when null).
    /// </summary>
    public IEnumerable<ErrorCode> GetErrorCodes(ToolFamily toolFamily, string? cultureName = null)
    {
        var culture = string.IsNullOrEmpty(cultureName) ? null : new CultureInfo(cultureName);
        var keyPrefix = toolFamily == ToolFamily.Revolution ? "Tool_ErrorCode_Rts_" : "Tool_ErrorCode_";

        return typeof(LocalizationKeys).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(field => (string)field.GetRawConstantValue()!)
            .Select(key => (Key: key, Match: ErrorCodeKeyRegex().Match(key)))
            .Where(k => k.Match.Success && k.Match.Groups[1].Value == keyPrefix)
            .Select(k => new ErrorCode
            {
                Code = $"{k.Match.Groups[2].Value}-{k.Match.Groups[3].Value}",
                Value = culture is null ? _localizationService.GetValue(k.Key) : _localizationService.GetValueByCulture(k.Key, culture)
            })
            .ToList();
    }

    [GeneratedRegex("^(Tool_ErrorCode_(?:Rts_)?)([0-9A-Z]{1,2})_([0-9A-F]{2}|xx)$")]
    private static partial Regex ErrorCodeKeyRegex();
}
