/*
 * Builds the navigation entries the app shows as two lists, a side menu and a dashboard, from
 * whether a tool is connected, its family, how it is linked and an optional tool-specific
 * parameter. GetAppSections picks the offline or online path, and each path fills both lists from
 * small factory methods. Each factory returns a new AppSection with a localized title, an icon
 * file name, a page route and an IsRootNavigator flag. Two factories are public so callers can
 * also build the torque estimator and virtual mode entries on their own.
 */
using InsightConnect.Common.Enums;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.ClutchTool;
using InsightConnect.Models.UiModels;

namespace InsightConnect.ViewModels.Helpers
{
    public class AppSectionHelper
    {
        /// <summary>
        /// Every title is looked up through this service at the moment a section is built, so
        /// calling GetAppSections again yields titles in the current language.
        /// </summary>
        private readonly ILocalizationService _localizationService;

        public AppSectionHelper(ILocalizationService localizationService)
        {
            _localizationService = localizationService;
        }

        /// <summary>
        /// Returns the menu list first and the dashboard list second. When isToolCoonected is
        /// false, toolFamily, communicationMode and parameter are ignored. parameter is only read
        /// for ClutchTool, where it must be a ClutchToolInformation.
        /// </summary>
        public (IEnumerable<AppSection>, IEnumerable<AppSection>) GetAppSections(bool isToolCoonected, ToolFamily toolFamily, CommunicationMode communicationMode, object parameter)
        {
            if (isToolCoonected)
            {
                return GetOnlineAppSections(toolFamily, communicationMode, parameter);
            }

            return GetOfflineAppSections();
        }

        private (IEnumerable<AppSection>, IEnumerable<AppSection>) GetOnlineAppSections(ToolFamily toolFamily, CommunicationMode communicationMode, object parameter)
        {
            // Menu and dashboard are filled by separate factory calls, so a page listed in both is
            // two distinct AppSection instances.
            var menuSections = GetOnlineMenuSections(toolFamily, parameter);
            var dashboardSections = GetOnlineDashboardSections(toolFamily, communicationMode, parameter);
            return (menuSections, dashboardSections);
        }

        private (IEnumerable<AppSection>, IEnumerable<AppSection>) GetOfflineAppSections()
        {
            var menuSections = GetOfflineMenuSections();
            var dashboardSections = GetOfflineDashboardSections();
            return (menuSections, dashboardSections);
        }

        /// <summary>
        /// A fixed five entries. Saved Pset and Tool Backup appear only in this offline dashboard
        /// and nowhere else in the class.
        /// </summary>
        private IEnumerable<AppSection> GetOfflineDashboardSections()
        {
            return
            [
                GetAppSettingSection(),
                GetErrorCodeSection(),
                GetAboutAppSection(),
                GetSavedPsetSection(),
                GetToolBackupSection()
            ];
        }

        /// <summary>
        /// A fixed four entries: Dashboard, Tool Logs, App Settings and About.
        /// </summary>
        private IEnumerable<AppSection> GetOfflineMenuSections()
        {
            return
            [
                GetDashboardSection(),
                GetToolLogsSection(),
                GetAppSettingSection(),
                GetAboutAppSection()
            ];
        }

        private IEnumerable<AppSection> GetOnlineDashboardSections(ToolFamily toolFamily, CommunicationMode communicationMode, object parameter)
        {
            // A List rather than a collection expression, because the Clutch branch inserts at the
            // front and the BLE step inserts in the middle.
            var dashboardSection = new List<AppSection>();

            // A family that matches none of these branches leaves the list empty before the BLE
            // step.
            if (toolFamily == ToolFamily.QX)
            {
                dashboardSection.Add(GetActivePsetSection());
                dashboardSection.Add(GetMorePsetSection());
                dashboardSection.Add(GetToolInfoSection());
                dashboardSection.Add(GetResultScreenSection());
                dashboardSection.Add(GetErrorCodeSection());
                dashboardSection.Add(GetAppSettingSection());
                dashboardSection.Add(GetAboutAppSection());
            }
            else if (toolFamily == ToolFamily.Revolution)
            {
                dashboardSection.Add(GetPsetSection("RtsPsetPage"));
                dashboardSection.Add(GetToolInfoSection());
                dashboardSection.Add(GetResultScreenSection());
                dashboardSection.Add(GetErrorCodeSection());
                dashboardSection.Add(GetAppSettingSection());
                dashboardSection.Add(GetAboutAppSection());
                dashboardSection.Add(GetTorqueEstimatorSection());
            }
            else if (toolFamily == ToolFamily.ClutchTool && parameter is ClutchToolInformation clutchToolInformation)
            {
                dashboardSection.Add(GetToolInfoSection());
                if (clutchToolInformation.IsProgrammableTool)
                {
                    // Insert at 0 puts Pset ahead of Tool Info. A programmable Clutch gets Pset,
                    // ToolInfo, Result, AppSetting, About. A non-programmable one gets ToolInfo,
                    // AppSetting, About.
                    dashboardSection.Insert(0, GetPsetSection("ClutchPsetPage"));
                    dashboardSection.Add(GetResultScreenSection());
                }
                dashboardSection.Add(GetAppSettingSection());
                dashboardSection.Add(GetAboutAppSection());
            }
            else if (toolFamily == ToolFamily.Accessory)
            {
                dashboardSection.Add(GetNetworkSettingsSection());
                dashboardSection.Add(GetToolInfoSection());
                dashboardSection.Add(GetAppSettingSection());
                dashboardSection.Add(GetAboutAppSection());
            }
            else if (toolFamily == ToolFamily.Unknown)
            {
                // Unknown gets ErrorCode, AppSetting and About. The BLE check below excludes
                // Unknown, so it never gets a Bluetooth entry.
                dashboardSection.AddRange(GetUnknownToolDashboardSections());
            }

            // List.Insert throws when the index exceeds Count. Math.Min keeps the index within
            // 0..Count, so a short list never faults.
            if (toolFamily != ToolFamily.Unknown && communicationMode == CommunicationMode.BLE)
            {
                // Index 3 lands in a different place for each family: after ToolInfo for QX, after
                // Result for Rts, after AppSetting for Accessory and for programmable Clutch, and at
                // the very end for non-programmable Clutch. A shorter list, such as the empty one
                // of a Clutch tool whose parameter is not a ClutchToolInformation, gets it at the end.
                dashboardSection.Insert(Math.Min(3, dashboardSection.Count), GetBluetoothToolSettingSection());
            }

            return dashboardSection;
        }

        private IEnumerable<AppSection> GetOnlineMenuSections(ToolFamily toolFamily, object parameter)
        {
            // Every online menu starts with Dashboard, and the last two additions always end it with
            // AppSetting and About. Unknown, or any family without a branch, gets only those
            // three.
            List<AppSection> menuSections = [GetDashboardSection()];
            // For example, a QX tool gets nine entries: Dashboard, ActivePset, MorePset, Clone,
            // ToolLogs, Utilities, ToolSetup, AppSetting, About.
            if (toolFamily == ToolFamily.QX)
            {
                menuSections.Add(GetActivePsetSection());
                menuSections.Add(GetMorePsetSection());
                menuSections.Add(GetCloneSection());
                menuSections.Add(GetToolLogsSection());
                menuSections.Add(GetUtilitiesSection());
                // QX and Rts both use "ToolSetupPage"; Clutch passes its own route below.
                menuSections.Add(GetToolSetupSection("ToolSetupPage"));
            }
            else if (toolFamily == ToolFamily.Revolution)
            {
                // Revolution gets a single Pset entry routed to "RtsPsetPage" where QX gets
                // separate Active and More Pset entries.
                menuSections.Add(GetPsetSection("RtsPsetPage"));
                menuSections.Add(GetCloneSection());
                menuSections.Add(GetToolLogsSection());
                menuSections.Add(GetUtilitiesSection());
                menuSections.Add(GetToolSetupSection("ToolSetupPage"));
            }
            else if (toolFamily == ToolFamily.ClutchTool && parameter is ClutchToolInformation clutchToolInformation)
            {
                // A non-programmable Clutch tool gets Dashboard, Utilities, ClutchToolSetup,
                // AppSetting, About. The Pset entry is added only for programmable ones.
                if (clutchToolInformation.IsProgrammableTool)
                {
                    menuSections.Add(GetPsetSection("ClutchPsetPage"));
                }
                menuSections.Add(GetUtilitiesSection());
                menuSections.Add(GetToolSetupSection("ClutchToolSetupPage"));
            }
            else if (toolFamily == ToolFamily.Accessory)
            {
                // Accessory menus get Dashboard, Utilities, AppSetting, About. Network settings
                // appear only on the Accessory dashboard, not here.
                menuSections.Add(GetUtilitiesSection());
            }

            menuSections.Add(GetAppSettingSection());
            menuSections.Add(GetAboutAppSection());
            return menuSections;
        }

        /// <summary>
        /// Used only by the online dashboard for ToolFamily.Unknown. Each call builds fresh
        /// instances.
        /// </summary>
        private IEnumerable<AppSection> GetUnknownToolDashboardSections()
        {
            return
            [
                GetErrorCodeSection(),
                GetAppSettingSection(),
                GetAboutAppSection(),
            ];
        }

        /// <summary>
        /// Shares its icon with GetPsetSection, and its title key with no other factory.
        /// </summary>
        private AppSection GetActivePsetSection()
        {
            return new AppSection
            {
                Title = _localizationService.GetValue("Common_Active_Pset"),
                Icon = "active_pset.png",
                TargetTypeRoute = "ActivePsetPage",
                IsRootNavigator = true
            };
        }

        private AppSection GetMorePsetSection()
        {
            return new AppSection
            {
                Title = _localizationService.GetValue("Menu_Title_More_Pset"),
                Icon = "more_pset.png",
                TargetTypeRoute = "MorePsetPage",
                IsRootNavigator = true
            };
        }

        /// <summary>
        /// The title key and icon are the same for every caller, so only the route tells the
        /// Revolution entry ("RtsPsetPage") from the Clutch one ("ClutchPsetPage").
        /// </summary>
        private AppSection GetPsetSection(string route)
        {
            return new AppSection
            {
                Title = _localizationService.GetValue("Common_Pset"),
                Icon = "active_pset.png",
                TargetTypeRoute = route,
                IsRootNavigator = true
            };
        }

        private AppSection GetAppSettingSection()
        {
            return new AppSection
            {
                Title = _localizationService.GetValue("Menu_Title_App_Settings"),
                Icon = "setting.png",
                TargetTypeRoute = "AppSettingPage",
                IsRootNavigator = true
            };
        }

        /// <summary>
        /// IsRootNavigator is false here, as for ResultPage, ToolInfo, Bluetooth, Saved Pset, Tool
        /// Backup, Torque Estimator and Virtual Mode. Dashboard, Pset, Clone, Utilities, Tool
        /// Setup, Tool Logs, App Settings and About set it true.
        /// </summary>
        private AppSection GetErrorCodeSection()
        {
            return new AppSection
            {
                Title = _localizationService.GetValue("Title_Error_Codes"),
                Icon = "error_code.png",
                TargetTypeRoute = "ErrorCodePage",
                IsRootNavigator = false
            };
        }

        private AppSection GetAboutAppSection()
        {
            return new AppSection
            {
                Title = _localizationService.GetValue("Menu_Title_About"),
                Icon = "about.png",
                TargetTypeRoute = "AboutPage",
                IsRootNavigator = true
            };
        }

        /// <summary>
        /// Routes to "LoadPsetPage" even though its title key refers to saved psets.
        /// </summary>
        private AppSection GetSavedPsetSection()
        {
            return new AppSection
            {
                Title = _localizationService.GetValue("Title_Saved_Pset"),
                Icon = "save.png",
                TargetTypeRoute = "LoadPsetPage",
                IsRootNavigator = false
            };
        }

        /// <summary>
        /// Routes to "RestorePage", which differs from its title key's wording.
        /// </summary>
        private AppSection GetToolBackupSection()
        {
            return new AppSection
            {
                Title = _localizationService.GetValue("Title_Tool_Backup"),
                Icon = "tool_backup.png",
                TargetTypeRoute = "RestorePage",
                IsRootNavigator = false
            };
        }

        private AppSection GetDashboardSection()
        {
            return new AppSection
            {
                Title = _localizationService.GetValue("Dashboard_Title"),
                Icon = "home.png",
                TargetTypeRoute = "DashboardPage",
                IsRootNavigator = true
            };
        }

        private AppSection GetToolLogsSection()
        {
            return new AppSection
            {
                Title = _localizationService.GetValue("ToolLogLandingPage_Title"),
                Icon = "tool_log.png",
                TargetTypeRoute = "ToolLogLandingPage",
                IsRootNavigator = true
            };
        }

        private AppSection GetResultScreenSection()
        {
            return new AppSection
            {
                Title = _localizationService.GetValue("ResultPage_Title"),
                Icon = "result.png",
                TargetTypeRoute = "ResultPage",
                IsRootNavigator = false
            };
        }

        private AppSection GetUtilitiesSection()
        {
            return new AppSection
            {
                Title = _localizationService.GetValue("Menu_Title_Utilities"),
                Icon = "utilities.png",
                TargetTypeRoute = "UtilitiesPage",
                IsRootNavigator = true
            };
        }

        /// <summary>
        /// QX and Revolution pass "ToolSetupPage" and Clutch passes "ClutchToolSetupPage". Title
        /// and icon are the same either way.
        /// </summary>
        private AppSection GetToolSetupSection(string route)
        {
            return new AppSection
            {
                Title = _localizationService.GetValue("Menu_Title_Tool_Setup"),
                Icon = "tool_setup.png",
                TargetTypeRoute = route,
                IsRootNavigator = true
            };
        }

        /// <summary>
        /// Reached only from the BLE step of the online dashboard, never from a menu or the offline
        /// lists.
        /// </summary>
        private AppSection GetBluetoothToolSettingSection()
        {
            return new AppSection
            {
                Title = _localizationService.GetValue("Dashboard_Bluetooth_Tool_Setting"),
                Icon = "bluetooth_setting.png",
                TargetTypeRoute = "BluetoothSettingPage",
                IsRootNavigator = false
            };
        }

        private AppSection GetToolInfoSection()
        {
            return new AppSection
            {
                Title = _localizationService.GetValue("ToolInfoPage_Title"),
                Icon = "info.png",
                TargetTypeRoute = "ToolInfoPage",
                IsRootNavigator = false
            };
        }

        private AppSection GetCloneSection()
        {
            return new AppSection
            {
                Title = _localizationService.GetValue("Menu_Title_Clone"),
                Icon = "clone.png",
                TargetTypeRoute = "ClonePage",
                IsRootNavigator = true
            };
        }
        /// <summary>
        /// Public, and also used inside the class as the last Revolution dashboard entry, before
        /// any BLE insertion.
        /// </summary>
        public AppSection GetTorqueEstimatorSection()
        {
            return new AppSection
            {
                Title = _localizationService.GetValue("TorqueEstimatorPage_Title"),
                Icon = "power.png",
                TargetTypeRoute = "TorqueEstimatorPage",
                IsRootNavigator = false
            };
        }

        /// <summary>
        /// Not called within this class. For example, Revolution yields "RtsVirtualModePage", while
        /// QX, ClutchTool, Accessory and Unknown all yield "PSetLandingPage".
        /// </summary>
        public AppSection GetVirtualModeSection(ToolFamily toolFamily)
        {
            string route = toolFamily == ToolFamily.Revolution ? "RtsVirtualModePage" : "PSetLandingPage";

            return new AppSection
            {
                Title = _localizationService.GetValue("AppSettingPage_Virtual_Mode"),
                Icon = "setting.png",
                TargetTypeRoute = route,
                IsRootNavigator = false,
            };
        }

        /// <summary>
        /// Unlike the other factories, it does not set IsRootNavigator, so the entry keeps whatever
        /// value AppSection starts with. It reuses the tool setup icon.
        /// </summary>
        private AppSection GetNetworkSettingsSection()
        {
            return new AppSection
            {
                Title = _localizationService.GetValue("NetworkSettingPage_Title"),
                Icon = "tool_setup.png",
                TargetTypeRoute = "NetworkSettingPage"
            };
        }
    }
}
