using System.Collections.ObjectModel;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.DataServices.Parsers.QX.Factory;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Factory;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.UiModels;

namespace InsightConnect.DataServices.Helpers;

/// <summary>
/// The simulated tools of virtual mode. A QX virtual tool is one of three types with a rated
/// torque and a tightening system; the first type with its first rating is the default.
/// </summary>
public static class VirtualModeHelper
{
	/// <summary>
	/// Motor speed and poles match the tool configurator: 27000 rpm with 4 poles for the 40 V
	/// angle tool, 20000 rpm with 6 for the others. The power gives each rating its output speed.
	/// </summary>
	private record VirtualTool(int Id, string TitleKey, uint MotorMaxSpeed, byte NumberofPoles, float PowerInWatts, int[] RatedTorques);

	private static readonly VirtualTool[] VirtualTools =
	[
		new(ToolConstants.Virtual_20vAngleId, "VirtualMode_ToolType_20V_Angle", 20000, 6, 500, [10, 20, 30, 50]),
		new(ToolConstants.Virtual_20vPistolId, "VirtualMode_ToolType_20V_Pistol", 20000, 6, 500, [2, 5, 8, 12]),
		new(ToolConstants.Virtual_40vAngleId, "VirtualMode_ToolType_40V_Angle", 27000, 4, 1000, [60, 90, 120])
	];

	/// <summary>
	/// A display version of a 34-pset tool generation, so the virtual tool is a current QX tool.
	/// </summary>
	private static readonly Version VirtualDisplayVersion = new(130, 0);
	private const string VirtualModelNumber = "QX-VIRTUAL";
	private const float DefaultTrValue = 1f;
	private const byte RtsDefaultPsetNumber = 1;
	private const byte RtsDefaultFlushLevel = 1;

	public static (VirtualMode VirtualMode, CurrentStatus CurrentStatus) GetDefaultVirtualMode(ILocalizationService localizationService)
	{
		var tool = VirtualTools[0];
		var ratedTorque = tool.RatedTorques[0];
		// Virtual mode always shows the pset at index 0.
		var psetId = ToolValueConverter.GetConfigIdFromStartPage(ToolValueConverter.GetPsetStartPage(0));
		var (commonSetting, step) = DefaultStrategies.GetTorqueStrategy(tool.MotorMaxSpeed, psetId, ratedTorque);

		var virtualMode = new VirtualMode
		{
			CommonSetting = commonSetting,
			Steps = [step],
			ReverseStep = DefaultStrategies.GetReverseStep(false, ratedTorque),
			ToolType = GetToolTypes(localizationService).First(),
			RatedTorque = GetRatedTorques(tool.Id, localizationService).First(),
			System = GetTighteningSystems(localizationService).First()
		};

		var currentStatus = new CurrentStatus(ReadOnlyCollection<byte>.Empty)
		{
			DisplayVersion = VirtualDisplayVersion,
			ToolType = (ushort)tool.Id,
			ToolMaxTorque = ratedTorque,
			MotorMaxSpeed = tool.MotorMaxSpeed,
			IsToolEnabled = true
		};

		return (virtualMode, currentStatus);
	}

	/// <summary>
	/// The factory pages of the default virtual tool. FactoryA holds its page bytes as one read from a tool does (the
	/// get reply: page id and data), since a saved pset file carries them.
	/// </summary>
	public static (FactoryA FactoryA, FactoryB FactoryB, FactoryCalibration FactoryCalibration) GetVirtualModeFactories()
	{
		var tool = VirtualTools[0];
		var factoryAParser = new FactoryAParser();
		var setPacket = factoryAParser.GetMessagePacket(new FactoryA { ModelNumber = VirtualModelNumber });
		var reply = QxBaseParser<FactoryA>.BuildFrame(0, (byte)MessageAckId.GetPageAck, setPacket[(ToolConstants.ResponseParseStartIndex - sizeof(ushort))..^1]);
		return ((FactoryA)factoryAParser.Parse(reply, false),
			new FactoryB { NumberofPoles = tool.NumberofPoles },
			new FactoryCalibration { AscValue = GetASCValue(tool, tool.RatedTorques[0]), TrValue = DefaultTrValue });
	}

	/// <summary>
	/// One virtual RTS tool of the first model type with one default pset.
	/// </summary>
	public static RtsVirtualMode GetDefaultRtsVirtualMode()
	{
		var toolType = ToolHelper.GetToolTypes(ToolFamily.Revolution).First();
		return new RtsVirtualMode
		{
			ToolType = toolType,
			ToolInformation = new ToolInformation { ModelNumber = toolType.Title, ToolFamily = ToolFamily.Revolution },
			RtsPset = new RtsPset
			{
				PsetNumber = RtsDefaultPsetNumber,
				TorqueLevel = RangeConstants.RtsTorqueLevelMinValue,
				FlushLevel = RtsDefaultFlushLevel,
				TighteningDirection = Direction.CW
			}
		};
	}

	public static IEnumerable<TitleId> GetToolTypes(ILocalizationService localizationService)
	{
		return VirtualTools.Select(t => new TitleId { Id = t.Id, Title = localizationService.GetValue(t.TitleKey) }).ToList();
	}

	/// <summary>
	/// The ratings of a tool type, each id being the torque in Nm; an unknown type has none.
	/// </summary>
	public static IEnumerable<TitleId> GetRatedTorques(int toolTypeId, ILocalizationService localizationService)
	{
		var unit = localizationService.GetValue("Common_TorqueUnit_Nm");
		return VirtualTools.FirstOrDefault(t => t.Id == toolTypeId)?.RatedTorques
			.Select(torque => new TitleId { Id = torque, Title = $"{torque} {unit}" }).ToList() ?? [];
	}

	public static IEnumerable<TitleId> GetTighteningSystems(ILocalizationService localizationService)
	{
		return
		[
			new TitleId { Id = ToolConstants.Virtual_StandardSystem, Title = localizationService.GetValue("MorePsetPage_Mode_Standard") },
			new TitleId { Id = ToolConstants.Virtual_EtsSystem, Title = localizationService.GetValue("GeneralSetupPage_ETS") }
		];
	}

	/// <summary>
	/// The ASC value scales the motor speed to the output speed (ToolValueConverter.GetToolSpeedInRpm).
	/// It is chosen so that the tool gives its power at the rated torque: a higher rating turns
	/// slower. An unknown tool type gives 0.
	/// </summary>
	public static float GetASCValue(TitleId ratedTorque, TitleId tool)
	{
		var virtualTool = VirtualTools.FirstOrDefault(t => t.Id == tool.Id);
		return virtualTool is null ? 0 : GetASCValue(virtualTool, ratedTorque.Id);
	}

	private static float GetASCValue(VirtualTool tool, int ratedTorque)
	{
		var outputSpeedInRpm = tool.PowerInWatts / ratedTorque * 60 / (2 * MathF.PI);
		return outputSpeedInRpm / ToolValueConverter.GetToolSpeedInRpm(tool.MotorMaxSpeed, 1, tool.NumberofPoles);
	}
}
