using InsightConnect.Common.Enums;
using InsightConnect.Common.Utils;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Models.PageParsers.ClutchTool;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Factory;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.UiModels;

namespace InsightConnect.DataServices.ToolCommunication;

/// <summary>
/// Shared state of the connected (or virtual) tool. It keeps the pages the view models set and
/// derives the tool type, pset count and flags from them on every read, so a change made to a
/// stored page is seen at once.
/// </summary>
public class AppToolState : IAppToolState
{
    #region Stored values

    public ToolFamily ToolFamily { get; private set; } = ToolFamily.Unknown;

    public CurrentStatus? CurrentStatus { get; private set; }

    public FlashMemory? FlashMemory { get; private set; }

    public GeneralSetting? GeneralSetting { get; private set; }

    public FactoryA? FactoryA { get; private set; }

    public FactoryCalibration? FactoryCalibration { get; private set; }

    public ToolInformation? ToolInformation { get; private set; }

    public RtsToolSetting? RtsToolSetting { get; private set; }

    public ClutchToolInformation? ClutchToolInformation { get; private set; }

    public ToolDynamicInfo? ToolDynamicInfo { get; private set; }

    public VirtualMode? VirtualMode { get; private set; }

    public RtsVirtualMode? RtsVirtualMode { get; private set; }

    public byte NumberofPoles { get; private set; }

    public bool IsVirtualModeEnabled { get; private set; }

    public bool IsWriteAuthenticated { get; private set; }

    #endregion Stored values

    #region Derived values

    /// <summary>
    /// From the display firmware's major version; Unknown until the status page is read.
    /// </summary>
    public ToolType ToolType => CurrentStatus?.DisplayVersion is { } displayVersion ? ToolUtil.GetToolType(displayVersion) : ToolType.Unknown;

    /// <summary>
    /// QX psets depend on the model, tool type and tubenut flag; other families have a fixed count.
    /// </summary>
    public int MaxPset => ToolFamily == ToolFamily.QX
        ? ToolUtil.GetMaxPset(FactoryA?.ModelNumber, ToolType, IsTubenutTool)
        : ToolUtil.GetMaxPset(ToolFamily);

    public float ToolMaxTorque => CurrentStatus?.ToolMaxTorque ?? 0f;

    public bool IsTubenutTool => CurrentStatus is not null && ToolUtil.IsTubenutTool(CurrentStatus.ToolType);

    /// <summary>
    /// From the model number: an RTS tool reports it in its tool information, a QX tool in its factory page.
    /// </summary>
    public bool IsWifiTool => ToolUtil.IsWifiTool(ToolFamily == ToolFamily.Revolution ? ToolInformation?.ModelNumber : FactoryA?.ModelNumber);

    /// <summary>
    /// A QX tool reports it in its status page, an RTS tool in its dynamic info.
    /// </summary>
    public bool IsControllerPaired => CurrentStatus?.IsControllerPaired ?? ToolDynamicInfo?.IsToolPaired ?? false;

    #endregion Derived values

    #region Public Methods

    public void SetToolFamily(ToolFamily toolFamily) => ToolFamily = toolFamily;

    public void SetToolStatus(CurrentStatus? currentStatus) => CurrentStatus = currentStatus;

    public void SetFlashMemory(FlashMemory? flashMemory) => FlashMemory = flashMemory;

    public void SetGeneralSetting(GeneralSetting? generalSetting) => GeneralSetting = generalSetting;

    public void SetFactoryA(FactoryA? factoryA) => FactoryA = factoryA;

    public void SetFactoryCalibration(FactoryCalibration? factoryCalibration) => FactoryCalibration = factoryCalibration;

    public void SetToolInformation(ToolInformation? toolInformation) => ToolInformation = toolInformation;

    public void SetRtsToolSetting(RtsToolSetting? rtsToolSetting) => RtsToolSetting = rtsToolSetting;

    public void SetClutchToolInformation(ClutchToolInformation? clutchToolInformation) => ClutchToolInformation = clutchToolInformation;

    public void SetToolDynamicInfo(ToolDynamicInfo? toolDynamicInfo) => ToolDynamicInfo = toolDynamicInfo;

    public void SetNumberofPoles(byte numberofPoles) => NumberofPoles = numberofPoles;

    public void SetVirtualMode(VirtualMode virtualMode) => VirtualMode = virtualMode;

    public void SetVirtualMode(RtsVirtualMode rtsVirtualMode) => RtsVirtualMode = rtsVirtualMode;

    public void SetVirtualModeStatus(bool isEnabled) => IsVirtualModeEnabled = isEnabled;

    public void SetWriteAuthenticated(bool isAuthenticated) => IsWriteAuthenticated = isAuthenticated;

    /// <summary>
    /// An accessory talks the QX page protocol; it is marked as its own family once its pages are stored.
    /// </summary>
    public void SetAccessory() => ToolFamily = ToolFamily.Accessory;

    /// <summary>
    /// Forgets the tool, its pages, the virtual tool and the passcode entry. Whether virtual mode
    /// is on is an app setting and stays as set.
    /// </summary>
    public void UnInitializeState()
    {
        ToolFamily = ToolFamily.Unknown;
        CurrentStatus = null;
        FlashMemory = null;
        GeneralSetting = null;
        FactoryA = null;
        FactoryCalibration = null;
        ToolInformation = null;
        RtsToolSetting = null;
        ClutchToolInformation = null;
        ToolDynamicInfo = null;
        VirtualMode = null;
        RtsVirtualMode = null;
        NumberofPoles = 0;
        IsWriteAuthenticated = false;
    }

    #endregion Public Methods
}
