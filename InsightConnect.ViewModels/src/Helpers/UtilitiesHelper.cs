/*
 * Builds the Utilities items the connected tool is offered. GetUtilitiesSections tests each item
 * against the family held in IAppToolState; the certificate item also checks the Wi-Fi flag.
 * AddSection keeps the items that pass, in a fixed order, with the localized title as Title and
 * the description as Value.
 */
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.UiModels;

namespace InsightConnect.ViewModels.Helpers;

/// <summary>
/// The Utilities menu. Item ids are the ones UtilitiesLandingPageViewModel routes on; each item is
/// offered to the families whose view model handles it.
/// </summary>
public class UtilitiesHelper
{
    private readonly ILocalizationService _localizationService;

    public UtilitiesHelper(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    public IEnumerable<TitleValue> GetUtilitiesSections(IAppToolState appToolState, CommunicationMode communicationMode)
    {
        var family = appToolState.ToolFamily;
        bool isQx = family == ToolFamily.QX, isRts = family == ToolFamily.Revolution;

        // Ids belong to items, not to positions. A QX tool without Wi-Fi gets 1, 2, 3, 4, 5, 6 and
        // 10; a Revolution tool gets 1, 2, 3, 4, 5, 7, 8 and 9.
        var sections = new List<TitleValue>();
        AddSection(sections, isQx || isRts, 1, LocalizationKeys.ToolUsagePage_Title, LocalizationKeys.UtilitiesPage_Description_ToolUsage);
        AddSection(sections, isQx || isRts || family == ToolFamily.Accessory, 2, LocalizationKeys.UtilitiesPage_FirmwareManagement,
            LocalizationKeys.UtilitiesPage_Description_Firmware_Management);
        // Factory reset is offered to every family except Unknown, so an Accessory ends with items
        // 2 and 3 only.
        AddSection(sections, family != ToolFamily.Unknown, 3, LocalizationKeys.UtilitiesPage_FactoryReset, LocalizationKeys.UtilitiesPage_Description_Factory_Reset);
        AddSection(sections, isQx || isRts, 4, LocalizationKeys.Title_Error_Codes, LocalizationKeys.UtilitiesPage_Description_Error_Code);
        AddSection(sections, isQx || isRts || family == ToolFamily.ClutchTool, 5, LocalizationKeys.ResultPage_Title,
            LocalizationKeys.UtilitiesPage_Description_Result_Screen);
        AddSection(sections, isQx, 6, LocalizationKeys.CalibrationPage_Title, LocalizationKeys.UtilitiesPage_Description_Calibration);
        // IsWifiTool also adds this item, so it can appear for a family other than Revolution,
        // even Unknown.
        AddSection(sections, isRts || appToolState.IsWifiTool, 7, LocalizationKeys.UtilitiesPage_Wifi_Certificate,
            LocalizationKeys.UtilitiesPage_Description_Wifi_Certificate);
        AddSection(sections, isRts, 8, LocalizationKeys.UtilitiesPage_Alarm_Title, LocalizationKeys.UtilitiesPage_Description_Alarm);
        AddSection(sections, isRts, 9, LocalizationKeys.ServicePage_Title, LocalizationKeys.UtilitiesPage_Description_IR_Service);
        AddSection(sections, isQx, 10, LocalizationKeys.ToolLicensePage_Title, LocalizationKeys.UtilitiesPage_Description_Tool_License);
        return sections;
    }

    /// <summary>
    /// Both texts are read in the current culture when the list is built, so the list must be
    /// rebuilt after a culture change to show the new language.
    /// </summary>
    private void AddSection(List<TitleValue> sections, bool isOffered, int id, string titleKey, string descriptionKey)
    {
        if (isOffered)
            sections.Add(new TitleValue { Id = id, Title = _localizationService.GetValue(titleKey), Value = _localizationService.GetValue(descriptionKey) });
    }
}
