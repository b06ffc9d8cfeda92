using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.DataServices.Converters;
using InsightConnect.Models.PageParsers.QX.Factory;
using InsightConnect.Models.PageParsers.QX.Pset;

namespace InsightConnect.DataServices.Helpers;

/// <summary>
/// The settings and steps a new pset or step starts with. Every value lies inside the ranges the
/// step pages validate: speeds as a share of the motor's maximum speed, torques as a share of
/// the tool's maximum torque, and limits at the step pages' own percentages of the target.
/// </summary>
public static class DefaultStrategies
{
	#region Constants

	private const byte SingleStepMode = 0;
	private const byte PrevailingTorqueMode = 2;
	private const byte PrevailingTorqueSteps = 3;
	private const byte TorqueShiftDown = 1;

	private const int TargetTorquePercent = 50;
	private const int TorqueHighLimitPercent = 120;
	private const int TorqueLowLimitPercent = 80;
	private const int ThresholdPercent = 50;
	private const int ShiftDownPointPercent = 25;

	private const int TargetAngle = 360;
	private const int PrevailingAngle = 180;
	private const int AngleHighLimitPercent = 110;
	private const int AngleLowLimitPercent = 90;
	private const int AngleThresholdPercent = 10;
	private const int AngleShiftDownPointPercent = 5;

	private const int FreeSpeedPercent = 100;
	private const int ShiftDownSpeedPercent = 25;
	private const float Acceleration = 0.9f;
	private const ushort StepTimeOutInMilliseconds = 5000;
	private const float DelayInMilliseconds = 1000;

	/// <summary>
	/// The reverse step is built without the motor speed, so it runs at a fixed motor speed:
	/// 25 % of a 20000 rpm motor.
	/// </summary>
	private const ushort ReverseSpeedInRpm = 5000;
	private const int TubenutReverseTorquePercent = 10;
	private const int TubenutReverseAngleHighLimit = 400;

	/// <summary>
	/// The third character 'N' is what ToolUtil.GetMaxPset reads as a one-pset legacy model.
	/// </summary>
	private const string OnePsetModelNumber = "QXN";
	private const string LegacyModelNumber = "QX-";

	#endregion

	#region Strategies

	public static (CommonSetting, PsetStep) GetTorqueStrategy(uint motorMaxSpeed, byte psetId, float toolMaxTorque)
	{
		return (GetCommonSetting(psetId, 1, SingleStepMode), GetTorqueStep(1, motorMaxSpeed, toolMaxTorque));
	}

	public static (CommonSetting, PsetStep) GetAngleStrategy(uint motorMaxSpeed, byte psetId, float toolMaxTorque)
	{
		return (GetCommonSetting(psetId, 1, SingleStepMode), GetAngleStep(1, TargetAngle, motorMaxSpeed, toolMaxTorque));
	}

	/// <summary>
	/// A pause of one second between steps, with the tool's whole torque range as its limits.
	/// </summary>
	public static PsetStep GetDelayStep(uint motorMaxSpeed, float toolMaxTorque)
	{
		var step = GetStep(1, Strategy.Delay, DelayInMilliseconds, motorMaxSpeed);
		SetToolTorqueWindow(step, toolMaxTorque);
		return step;
	}

	/// <summary>
	/// Three steps: the cut-in angle, the prevailing angle and the final torque.
	/// </summary>
	public static (CommonSetting, List<PsetStep>) GetPrevailingTorqueStrategy(uint motorMaxSpeed, float toolMaxTorque, byte psetId)
	{
		return (GetCommonSetting(psetId, PrevailingTorqueSteps, PrevailingTorqueMode),
		[
			GetAngleStep(1, TargetAngle, motorMaxSpeed, toolMaxTorque),
			GetAngleStep(2, PrevailingAngle, motorMaxSpeed, toolMaxTorque),
			GetTorqueStep(3, motorMaxSpeed, toolMaxTorque)
		]);
	}

	/// <summary>
	/// Tubenut tools reverse to a small torque (10 % of the tool's maximum, the top of the reverse
	/// torque range) within 400°; other tools reverse by angle, up to 120 % of the tool's torque.
	/// </summary>
	public static PsetStep GetReverseStep(bool isTubenutTool, float toolMaxTorque)
	{
		PsetStep step;
		if (isTubenutTool)
		{
			var target = GetPercent(toolMaxTorque, TubenutReverseTorquePercent);
			step = new PsetStep
			{
				Strategy = Strategy.Torque,
				Target = target,
				TorqueHightLimit = GetPercent(target, TorqueHighLimitPercent),
				AngleHighLimit = TubenutReverseAngleHighLimit
			};
		}
		else
		{
			step = new PsetStep
			{
				Strategy = Strategy.Angle,
				Target = TargetAngle,
				AngleHighLimit = (int)GetPercent(TargetAngle, AngleHighLimitPercent),
				AngleLowLimit = (int)GetPercent(TargetAngle, AngleLowLimitPercent),
				TorqueHightLimit = GetPercent(toolMaxTorque, TorqueHighLimitPercent)
			};
		}

		step.StepId = ToolConstants.ReverseStepId;
		step.Direction = Direction.CCW;
		step.FreeSpeed = ReverseSpeedInRpm;
		step.ShiftDownSpeed = ReverseSpeedInRpm;
		step.Acceleration = Acceleration;
		step.StepTimeOut = StepTimeOutInMilliseconds;
		return step;
	}

	/// <summary>
	/// Legacy backups name the tool type instead of holding FactoryA. The model number made here
	/// carries what the type says about pset capacity: one pset or the type's usual count. An
	/// unknown or missing type gives no model number, which no tool matches.
	/// </summary>
	public static FactoryA GetFactoryAFromLegacyToolType(string? legacyToolType)
	{
		var modelNumber = legacyToolType switch
		{
			ToolConstants.LegacyWithOnePset or ToolConstants.QCX1_1_WithOnePset => OnePsetModelNumber,
			ToolConstants.Legacy or ToolConstants.QCX1_1 or ToolConstants.QX_MTC or ToolConstants.Tower => LegacyModelNumber,
			_ => null
		};

		return new FactoryA { ModelNumber = modelNumber };
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// ProgrammedSteps counts the tightening steps and the reverse step.
	/// </summary>
	private static CommonSetting GetCommonSetting(byte psetId, byte numberOfTighteningSteps, byte tighteningMode)
	{
		return new CommonSetting
		{
			ConfigurationId = psetId,
			NumberOfTighteningSteps = numberOfTighteningSteps,
			ProgrammedSteps = (byte)(numberOfTighteningSteps + 1),
			TighteningMode = tighteningMode,
			IsReverseEnabled = true
		};
	}

	private static PsetStep GetTorqueStep(byte stepId, uint motorMaxSpeed, float toolMaxTorque)
	{
		var target = GetPercent(toolMaxTorque, TargetTorquePercent);
		var step = GetStep(stepId, Strategy.Torque, target, motorMaxSpeed);
		step.TorqueHightLimit = GetPercent(target, TorqueHighLimitPercent);
		step.TorqueLowLimit = GetPercent(target, TorqueLowLimitPercent);
		step.Threshold = GetPercent(target, ThresholdPercent);
		step.ShiftDownPoint = GetPercent(target, ShiftDownPointPercent);
		step.ShiftDownType = TorqueShiftDown;
		step.AngleHighLimit = RangeConstants.AngleMaxValue;
		return step;
	}

	private static PsetStep GetAngleStep(byte stepId, int targetAngle, uint motorMaxSpeed, float toolMaxTorque)
	{
		var step = GetStep(stepId, Strategy.Angle, targetAngle, motorMaxSpeed);
		step.AngleHighLimit = (int)GetPercent(targetAngle, AngleHighLimitPercent);
		step.AngleLowLimit = (int)GetPercent(targetAngle, AngleLowLimitPercent);
		step.ShiftDownType = TorqueShiftDown;
		SetToolTorqueWindow(step, toolMaxTorque);
		return step;
	}

	/// <summary>
	/// Steps that do not aim at a torque may use the tool's whole torque; the angle count starts
	/// at the threshold.
	/// </summary>
	private static void SetToolTorqueWindow(PsetStep step, float toolMaxTorque)
	{
		step.TorqueHightLimit = toolMaxTorque;
		step.Threshold = GetPercent(toolMaxTorque, AngleThresholdPercent);
		step.ShiftDownPoint = GetPercent(toolMaxTorque, AngleShiftDownPointPercent);
	}

	private static PsetStep GetStep(byte stepId, Strategy strategy, float target, uint motorMaxSpeed)
	{
		return new PsetStep
		{
			StepId = stepId,
			Strategy = strategy,
			Target = target,
			Direction = Direction.CW,
			FreeSpeed = (ushort)ToolValueConverter.SpeedPercentToRpm(FreeSpeedPercent, motorMaxSpeed),
			ShiftDownSpeed = (ushort)ToolValueConverter.SpeedPercentToRpm(ShiftDownSpeedPercent, motorMaxSpeed),
			Acceleration = Acceleration,
			StepTimeOut = StepTimeOutInMilliseconds,
			IsBatchDecrementEnabled = true
		};
	}

	private static float GetPercent(float value, int percent)
	{
		return (float)ToolValueConverter.GetValueInPercent(value, percent);
	}

	#endregion
}
