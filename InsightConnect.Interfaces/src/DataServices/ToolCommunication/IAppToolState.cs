using InsightConnect.Common.Enums;
using InsightConnect.Models.PageParsers.ClutchTool;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Factory;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.UiModels;

namespace InsightConnect.Interfaces.DataServices.ToolCommunication;

/// <summary>
/// What the app knows about the connected (or virtual) tool: the pages read from it and the values
/// derived from them. The getters return the stored instances.
/// </summary>
public interface IAppToolState
{
    ToolFamily ToolFamily { get; }

    ToolType ToolType { get; }

    CurrentStatus? CurrentStatus { get; }

    FlashMemory? FlashMemory { get; }

    GeneralSetting? GeneralSetting { get; }

    FactoryA? FactoryA { get; }

    FactoryCalibration? FactoryCalibration { get; }

    ToolInformation? ToolInformation { get; }

    RtsToolSetting? RtsToolSetting { get; }

    ClutchToolInformation? ClutchToolInformation { get; }

    VirtualMode? VirtualMode { get; }

    RtsVirtualMode? RtsVirtualMode { get; }

    byte NumberofPoles { get; }

    int MaxPset { get; }

    float ToolMaxTorque { get; }

    bool IsTubenutTool { get; }

    bool IsWifiTool { get; }

    bool IsControllerPaired { get; }

    bool IsVirtualModeEnabled { get; }

    bool IsWriteAuthenticated { get; }

    void SetToolFamily(ToolFamily toolFamily);

    void SetToolStatus(CurrentStatus? currentStatus);

    void SetFlashMemory(FlashMemory? flashMemory);

    void SetGeneralSetting(GeneralSetting? generalSetting);

    void SetFactoryA(FactoryA? factoryA);

    void SetFactoryCalibration(FactoryCalibration? factoryCalibration);

    void SetToolInformation(ToolInformation? toolInformation);

    void SetRtsToolSetting(RtsToolSetting? rtsToolSetting);

    void SetClutchToolInformation(ClutchToolInformation? clutchToolInformation);

    /// <summary>
    /// The live state of an RTS tool, which tells whether it is paired to a controller.
    /// </summary>
    void SetToolDynamicInfo(ToolDynamicInfo? toolDynamicInfo);

    void SetNumberofPoles(byte numberofPoles);

    void SetVirtualMode(VirtualMode virtualMode);

    void SetVirtualMode(RtsVirtualMode rtsVirtualMode);

    void SetVirtualModeStatus(bool isEnabled);

    void SetWriteAuthenticated(bool isAuthenticated);

    /// <summary>
    /// The connected tool is an accessory.
    /// </summary>
    void SetAccessory();

    /// <summary>
    /// Forgets the tool: every page and derived value goes back to its start value.
    /// </summary>
    void UnInitializeState();
}
