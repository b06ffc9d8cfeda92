/*
 * Builds the localized title/value rows shown on a tool information page for whichever tool is
 * connected. When the page is navigated to, InitialiseData shows a loader and picks a loader
 * method by the shared tool state's ToolFamily. It then swaps the rows into ToolInfos, or calls
 * OnInitialDataFetchFailed when nothing comes back. The QX and accessory loaders first refresh the
 * status through ViewModelHelper.GetCurrentStatus and then read cached data from _appToolState;
 * the Revolution loader fetches dynamic info through a helper, and the QX and clutch loaders also
 * request data from the tool with SetToolMessage. Each loader returns an empty sequence when any
 * piece it needs is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Observable;
using InsightConnect.Common.Utils;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Parsers.ClutchTool;
using InsightConnect.DataServices.Parsers.QX.Factory;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.ClutchTool;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Factory;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.UiModels;
using InsightConnect.ViewModels.Helpers;

namespace InsightConnect.ViewModels.ToolInfo;

public partial class ToolInfoPageViewModel : BasePageViewModel
{
    /// <summary>
    /// Shared connection state: the tool family, flags and cached pages. The loaders read it only
    /// after their refresh calls have run, so they see current values.
    /// </summary>
    private readonly IAppToolState _appToolState;

    /// <summary>
    /// The generated ToolInfos property raises change notifications; the page binds to this
    /// collection of rows.
    /// </summary>
    [ObservableProperty]
    private ObservableRangeCollection<TitleValue> _toolInfos;

    public ToolInfoPageViewModel(INavigationService navigationService, ICommunicator communicator,
        IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService,
        IAppToolState appToolState) : base(
        navigationService, communicator, alertService, appLogger, localizationService)
    {
        _appToolState = appToolState;
        // The collection starts empty so the view has a non-null source before any data arrives;
        // later loads refill this same instance instead of replacing it.
        ToolInfos = new ObservableRangeCollection<TitleValue>();
    }

    /// <summary>
    /// Runs once per navigation. It ends either by filling ToolInfos or by calling
    /// OnInitialDataFetchFailed, and in both cases the loader is dismissed.
    /// </summary>
    private async Task InitialiseData()
    {
        try
        {
            AppLogger.InformationLog("Initialise data started");
            // The loader is started inside the try, so the finally block closes it even if a tool
            // request throws or the method returns early.
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);
            // Maps each supported family to its row builder. A family missing from this map leaves
            // toolInfo null and takes the failure path below.
            var toolFamilyDataLoaders = new Dictionary<ToolFamily, Func<Task<IEnumerable<TitleValue>>>>
            {
                [ToolFamily.QX] = GetQxToolInfo,
                [ToolFamily.Revolution] = GetRtsToolInfo,
                [ToolFamily.ClutchTool] = GetClutchToolInfo,
                [ToolFamily.Accessory] = GetAccessoryToolInfo
            };

            IEnumerable<TitleValue> toolInfo = null;
            // ContainsKey guards the indexer, which would throw KeyNotFoundException for an
            // unmapped family.
            if (toolFamilyDataLoaders.ContainsKey(_appToolState.ToolFamily))
            {
                toolInfo = await toolFamilyDataLoaders[_appToolState.ToolFamily]().ConfigureAwait(false);
            }

            // Null and empty are treated alike, because every loader returns Enumerable.Empty when
            // a needed piece of data is missing.
            if (toolInfo == null || !toolInfo.Any())
            {
                await OnInitialDataFetchFailed().ConfigureAwait(false);
                return;
            }

            // The existing ToolInfos instance is passed in, so the view keeps its binding while
            // the rows change.
            this.ClearAndAddObservableRangeCollection(ToolInfos, toolInfo);
            AppLogger.InformationLog("Initialise data ended");
        }
        finally
        {
            // Runs on success, on failure and on exception, so the loader never stays on screen.
            await AlertService.DismissLoader().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// QX needs four cached pieces plus a user calibration page read live from the tool. If any of
    /// them is null, no rows are shown.
    /// </summary>
    private async Task<IEnumerable<TitleValue>> GetQxToolInfo()
    {
        AppLogger.InformationLog("Getting QX tool info");
        FactoryCalibration userCalibration = null;
        // This refresh must come before the reads below, since those reads take whatever the state
        // holds right after it.
        await ViewModelHelper.GetCurrentStatus(this, _appToolState, AppLogger).ConfigureAwait(false);
        var flashMemory = _appToolState.FlashMemory;
        var currentStatus = _appToolState.CurrentStatus;
        var factoryA = _appToolState.FactoryA;
        var factoryCalibration = _appToolState.FactoryCalibration;

        if (currentStatus is null || flashMemory is null || factoryA is null || factoryCalibration is null)
        {
            return Enumerable.Empty<TitleValue>();
        }

        var factoryCalibrationParser = new FactoryCalibrationParser();
        // The user calibration page id comes from flash memory, so flashMemory has to be non-null
        // before this line. SetToolMessage receives this template together with the parser.
        var factoryCalibrationPage = new FactoryCalibration(null) { PageId = flashMemory.UserCalibrationPage };

        userCalibration = await SetToolMessage(factoryCalibrationParser, factoryCalibrationPage)
            .ConfigureAwait(false);

        // A null result means the calibration read failed, and the whole list is dropped rather
        // than shown partly.
        if (userCalibration is null)
        {
            return Enumerable.Empty<TitleValue>();
        }

        // List order is display order. Free speed uses the factory calibration ASC value, while
        // the ASC row further down shows the user calibration value.
        var data = new List<TitleValue>
        {
            new()
            {
                Title = LocalizationService.GetValue("ToolInfoPage_Connection_Status"),
                Value = GetConnectionStatus()
            },
            new()
            {
                Title = LocalizationService.GetValue("ToolInfoPage_Model_Number"), Value = factoryA.ModelNumber
            },
            new()
            {
                Title = LocalizationService.GetValue("ToolInfoPage_Serial_Number"),
                Value = factoryA.ToolSerialNumber
            },
            new()
            {
                Title = LocalizationService.GetValue("ToolInfoPage_Maximum_Torque"),
                Value = $"{currentStatus.ToolMaxTorque} {LocalizationService.GetValue("Common_TorqueUnit_Nm")}"
            },
            new()
            {
                Title = LocalizationService.GetValue("StepPage_Free_Speed"),
                Value = GetFreeSpeed(currentStatus.MotorMaxSpeed, factoryCalibration.AscValue)
            },
            new()
            {
                Title = LocalizationService.GetValue("ToolInfoPage_ETS_Capable"),
                Value = GetETSCapable(currentStatus.IsEtsCapable)
            },
            new()
            {
                Title = LocalizationService.GetValue("MorePsetPage_Mode_Title"),
                Value = GetModeType(currentStatus.ActivePset)
            },
            new()
            {
                Title = LocalizationService.GetValue("ToolInfoPage_Display_Firmware"),
                Value = $"{currentStatus.DisplayVersion}"
            },
            new()
            {
                Title = LocalizationService.GetValue("ToolInfoPage_Motor_Firmware"),
                Value = $"{currentStatus.MCEVersion}"
            },
            new()
            {
                Title = LocalizationService.GetValue("ToolInfoPage_Radio_Version"),
                Value = $"{currentStatus.RadioVersion}"
            },
            new()
            {
                Title = LocalizationService.GetValue("ToolInfoPage_TR_Calibration"),
                Value = $"{userCalibration.TrValue}"
            },
            new()
            {
                Title = LocalizationService.GetValue("ToolInfoPage_ASC_Calibration"),
                Value = $"{userCalibration.AscValue}"
            }
        };

        // Wi-Fi tools get one more row, added at the end of the list.
        if (_appToolState.IsWifiTool)
        {
            data.Add(new TitleValue
            {
                Title = LocalizationService.GetValue("ToolInfoPage_Wifi_Version"),
                Value = $"{currentStatus.WifiVersion}"
            });
        }

        return data;
    }

    /// <summary>
    /// The Revolution dynamic info is fetched through the helper, while the model, serial, hardware
    /// and MAC values come from ToolInformation already held in the state.
    /// </summary>
    private async Task<IEnumerable<TitleValue>> GetRtsToolInfo()
    {
        AppLogger.InformationLog("Getting Rts tool info");
        var toolDynamicInfo = await ViewModelHelper.GetToolDynamicInfo(this, _appToolState, AppLogger)
            .ConfigureAwait(false);

        var toolInfo = _appToolState.ToolInformation;
        if (toolInfo is null || toolDynamicInfo is null)
        {
            return Enumerable.Empty<TitleValue>();
        }

        var data = new List<TitleValue>
        {
            new()
            {
                Title = LocalizationService.GetValue("ToolInfoPage_Connection_Status"),
                Value = GetConnectionStatus()
            },
            new()
            {
                Title = LocalizationService.GetValue("ToolInfoPage_Model_Number"), Value = toolInfo.ModelNumber
            },
            new()
            {
                Title = LocalizationService.GetValue("ToolInfoPage_Serial_Number"),
                Value = toolInfo.SerialNumber
            },
            new()
            {
                Title = LocalizationService.GetValue("ToolInfoPage_Motor_Firmware"),
                Value = $"{toolInfo.HardwareVersion}"
            },
            new()
            {
                Title = LocalizationService.GetValue("Common_Firmware_Version"),
                Value = $"{toolDynamicInfo.FirmwareVersion}"
            },
            new()
            {
                Title = LocalizationService.GetValue("ToolUsagePage_LifetimeCycleCount"),
                Value = $"{toolDynamicInfo.LifeTimeCycleCount}"
            },
            new()
            {
                Title = LocalizationService.GetValue("Common_Mac_Address"),
                Value = StringConverter.GetHexString(toolInfo.MacAddress, ":")
                        ?? ""
            }
        };

        return data;
    }

    /// <summary>
    /// The clutch dynamic info is requested with a null page template, and the static details come
    /// from ClutchToolInformation. Unlike QX and Revolution, this list has no connection status
    /// row.
    /// </summary>
    private async Task<IEnumerable<TitleValue>> GetClutchToolInfo()
    {
        AppLogger.InformationLog("Getting Clutch tool info");
        var parser = new ClutchToolDynamicInfoParser();

        var toolDynamicInfo = await SetToolMessage(parser, null).ConfigureAwait(false);

        var toolInfo = _appToolState.ClutchToolInformation;
        if (toolInfo is null || toolDynamicInfo is null)
        {
            return Enumerable.Empty<TitleValue>();
        }

        var data = new List<TitleValue>
        {
            new()
            {
                Title = LocalizationService.GetValue("ToolInfoPage_Model_Number"), Value = toolInfo.ModelNumber
            },
            new()
            {
                Title = LocalizationService.GetValue("ToolInfoPage_Serial_Number"),
                Value = toolInfo.SerialNumber
            },
            new()
            {
                Title = LocalizationService.GetValue("Common_Hardware_Version"),
                Value = $"{toolInfo.HardwareVersion}"
            },
            new()
            {
                Title = LocalizationService.GetValue("StepPage_Free_Speed"),
                Value = $"{toolInfo.ToolMaxSpeed} {LocalizationService.GetValue("Unit_RPM")}"
            },
            new()
            {
                Title = LocalizationService.GetValue("ToolInfoPage_Maximum_Torque"),
                Value = $"{toolInfo.ToolMaxTorque} {LocalizationService.GetValue("Common_TorqueUnit_Nm")}"
            },
            new()
            {
                Title = LocalizationService.GetValue("Common_Firmware_Version"),
                Value = $"{toolDynamicInfo.FirmwareVersion}"
            },
            new()
            {
                Title = LocalizationService.GetValue("ToolUsagePage_LifetimeCycleCount"),
                Value = $"{toolDynamicInfo.LifeTimeCycleCount}"
            }
        };

        return data;
    }

    /// <summary>
    /// Accessories get only three rows. The firmware row shows the status's WifiVersion.
    /// </summary>
    private async Task<IEnumerable<TitleValue>> GetAccessoryToolInfo()
    {
        AppLogger.InformationLog("Getting Accessory tool info");

        await ViewModelHelper.GetCurrentStatus(this, _appToolState, AppLogger).ConfigureAwait(false);

        var currentStatus = _appToolState.CurrentStatus;
        var factoryA = _appToolState.FactoryA;

        if (currentStatus is null || factoryA is null)
        {
            return Enumerable.Empty<TitleValue>();
        }

        var data = new List<TitleValue>
        {
            new()
            {
                Title = LocalizationService.GetValue("ToolInfoPage_Model_Number"), Value = factoryA.ModelNumber
            },
            new()
            {
                Title = LocalizationService.GetValue("ToolInfoPage_Serial_Number"),
                Value = factoryA.ToolSerialNumber
            },
            new()
            {
                Title = LocalizationService.GetValue("Common_Firmware_Version"),
                Value = $"{currentStatus.WifiVersion}"
            }
        };

        return data;
    }

    /// <summary>
    /// activePset is zero-based and IsBasicMode is given the one-based number, so an activePset of
    /// 0 checks pset 1. byte + 1 is computed as int, so 255 becomes 256 without wrapping.
    /// </summary>
    private string GetModeType(byte activePset)
    {
        return ToolUtil.IsBasicMode(activePset + 1) ? LocalizationService.GetValue("MorePsetPage_Mode_Basic") : LocalizationService.GetValue("MorePsetPage_Mode_Standard");
    }

    /// <summary>
    /// The converter combines motor max speed, the ASC calibration value and the state's pole
    /// count. The int cast truncates, so a result of 1234.9 is shown as "1234" followed by the RPM
    /// unit.
    /// </summary>
    private string GetFreeSpeed(uint motorMaxSpeed, float ascValue)
    {
        var speed = ToolValueConverter.GetToolSpeedInRpm(motorMaxSpeed, ascValue, _appToolState.NumberofPoles);
        return $"{(int)speed} {LocalizationService.GetValue("Unit_RPM")}";
    }

    private string GetETSCapable(bool isEtsCapable)
    {
        return !isEtsCapable ? LocalizationService.GetValue("Common_No") : LocalizationService.GetValue("Common_Yes");
    }

    private string GetConnectionStatus()
    {
        // Any communication mode other than BLE or USB falls to the default label.
        return Communicator.CommunicationType switch
        {
            CommunicationMode.BLE => LocalizationService.GetValue("Common_Bluetooth"),
            CommunicationMode.USB => LocalizationService.GetValue("Common_USB"),
            _ => LocalizationService.GetValue("Common_Unkown")
        };
    }

    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        // OnNavigatedTo is void, so InitialiseData runs without being awaited here; the handler
        // given to Await rethrows any exception it receives.
        InitialiseData().Await(ex => throw ex);
    }
}
