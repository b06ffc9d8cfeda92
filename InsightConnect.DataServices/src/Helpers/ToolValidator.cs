using InsightConnect.Common.Enums;
using InsightConnect.Common.Utils;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Factory;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.DataServices.Helpers;

/// <summary>
/// Decides whether a backup may be written to the connected tool. Psets hold absolute torques,
/// motor speeds and page layouts, so a backup only fits a tool of the same kind.
/// </summary>
public class ToolValidator(ILocalizationService localizationService)
{
	private const int RtsToolTypeLength = 6;

	/// <summary>
	/// Checks, in order: the tool type (display generation, tool-type code and pset capacity),
	/// the maximum torque, the motor's maximum speed, the QX feature byte and, when asked, the
	/// wireless module. The first mismatch gives false and its message; a tool of unknown
	/// generation is refused.
	/// </summary>
	public (bool, string?) IsValidToolForLoad(CurrentStatus backupStatus, CurrentStatus toolStatus, FactoryA backupFactoryA,
		FactoryA toolFactoryA, bool isWirelessCheckRequired)
	{
		var errorKey =
			!IsSameToolType(backupStatus, toolStatus, backupFactoryA, toolFactoryA) ? "Error_File_Load_Invalid_ToolType"
			: backupStatus.ToolMaxTorque != toolStatus.ToolMaxTorque ? "Error_File_Load_Invalid_Max_Torque"
			: backupStatus.MotorMaxSpeed != toolStatus.MotorMaxSpeed ? "Error_File_Load_Invalid_Motor"
			: backupStatus.QXFeature != toolStatus.QXFeature ? "Error_File_Load_Invalid_QX_Feature"
			: isWirelessCheckRequired && backupStatus.WirelessPresentFlag != toolStatus.WirelessPresentFlag ? "Error_File_Load_Invalid_Wireless"
			: null;

		return errorKey is null ? (true, null) : (false, localizationService.GetValue(errorKey));
	}

	/// <summary>
	/// Radio settings fit a radio of the same major version only; a missing version never fits.
	/// </summary>
	public bool IsValidRadioVersion(CurrentStatus backupStatus, CurrentStatus toolStatus)
	{
		return backupStatus.RadioVersion is { } backupVersion && toolStatus.RadioVersion is { } toolVersion
			&& backupVersion.Major == toolVersion.Major;
	}

	/// <summary>
	/// RTS torque levels are relative to the tool's torque class, so the backup must come from the
	/// same family and the same six-character model type.
	/// </summary>
	public (bool, string?) IsValidRtsToolForLoad(ToolInformation backupInformation, ToolInformation toolInformation)
	{
		var isSameModel = backupInformation.ToolFamily == toolInformation.ToolFamily
			&& GetRtsToolType(backupInformation.ModelNumber) is { } backupType
			&& backupType.Equals(GetRtsToolType(toolInformation.ModelNumber), StringComparison.OrdinalIgnoreCase);

		return isSameModel ? (true, null) : (false, localizationService.GetValue("Error_File_Load_Invalid_ToolType"));
	}

	private static bool IsSameToolType(CurrentStatus backupStatus, CurrentStatus toolStatus, FactoryA backupFactoryA, FactoryA toolFactoryA)
	{
		if (backupStatus.DisplayVersion is null || toolStatus.DisplayVersion is null)
			return false;

		var toolType = ToolUtil.GetToolType(toolStatus.DisplayVersion);
		return toolType != ToolType.Unknown
			&& ToolUtil.GetToolType(backupStatus.DisplayVersion) == toolType
			&& backupStatus.ToolType == toolStatus.ToolType
			&& ToolUtil.GetMaxPset(backupFactoryA.ModelNumber, toolType, ToolUtil.IsTubenutTool(backupStatus.ToolType))
				== ToolUtil.GetMaxPset(toolFactoryA.ModelNumber, toolType, ToolUtil.IsTubenutTool(toolStatus.ToolType));
	}

	private static string? GetRtsToolType(string modelNumber)
	{
		return modelNumber?.Length >= RtsToolTypeLength ? modelNumber[..RtsToolTypeLength] : null;
	}
}
