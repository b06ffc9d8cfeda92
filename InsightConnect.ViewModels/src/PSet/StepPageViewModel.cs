/*
 * Drives the editing page for one pset step. It reacts to a strategy selection by rebuilding the
 * target title, the limit-visibility flags, the target range and validation, and the default
 * target value. Navigation parameters supply the page title and the full step list in _steps. The
 * delay-position check and the prevailing free-speed copy both depend on that list, which stays
 * empty until a "PsetSteps" parameter arrives. Saving first runs the base save and then, for
 * prevailing step 1, copies its free speed onto step 2.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Parsers.QX.Pset;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers.QX.Pset;
using InsightConnect.Models.UiModels;

using IToolPage = InsightConnect.Models.Interfaces.ToolPage.IToolPage;

namespace InsightConnect.ViewModels.PSet;

public partial class StepPageViewModel : BaseStepViewModel
{
	/// <summary>
	/// Applied for every non-delay strategy; delay steps get 100 instead.
	/// </summary>
	private const string _defaultTargetValue = "1";
	private List<PsetStep> _steps = [];

	[ObservableProperty] private string _targetTitle;
	[ObservableProperty] private bool _canShowStrategy = true;
	[ObservableProperty] private bool _canShowTorqueLimitFirst = true;
	[ObservableProperty] private bool _canShowAngleLimit = true;
	[ObservableProperty] private bool _isPrevailingStep1;
	[ObservableProperty] private bool _isPrevailingStep2;

	public StepPageViewModel(
		INavigationService navigationService,
		ICommunicator communicator,
		IAlertService alertService,
		IAppLogger appLogger,
		ILocalizationService localizationService,
		IAppToolState appToolState) : base(
		navigationService,
		communicator,
		alertService,
		appLogger,
		localizationService,
		appToolState)
	{ }

	[RelayCommand]
	private void StrategyChanged(TitleId strategyData)
	{
		// Reselecting the current strategy returns early, so a target the user already entered is
		// not overwritten by the default.
		var strategyValue = (Strategy)strategyData.Id;

		if(StepStrategy == strategyValue)
		{
			return;
		}

		AppLogger.InformationLog($"Step strategy selected : {strategyValue}");
		StepStrategy = strategyValue;

		// needs to be call before SetLimitControl()
		// because IsPrevailingStep1 can only be accessed here just before SetLimitControl()
		SetTargetTitle();
		SetLimitControl();

		UpdateTargetRange();
		UpdateTargetValidations();

		if(StepStrategy == Strategy.Delay)
		{
			// for delay step set initial target value to 100
			StepUiModel.Target.Value = $"{100}";

			// Only the strategy field is flagged here; AreFieldsValid repeats the same position
			// check so saving is still blocked.
			if(IsDelayStepAtFirstOrLast())
			{
				AppLogger.InformationLog("Delay step set at first or last");
				StepUiModel.Strategy.ErrorMessage =
					LocalizationService.GetValue("Error_DelayStep_Description");
				StepUiModel.Strategy.IsValid = false;
			}
		}
		else
		{
			// set as 1 irrespective of unit(ft-lb, Nm, or Angle),
			StepUiModel.Target.Value = _defaultTargetValue;
			TargetChangedCommand.Execute(null);
		}
	}

	protected override void OnDataInitialised()
	{
		base.OnDataInitialised();

		if(IsPrevailingTorque)
		{
			// Only the last decimal digit counts, e.g. StepId 21 gives 1 (step 1) and 22 gives 2
			// (step 2); any other digit leaves both flags false.
			int stepNumber = StepId % 10;
			IsPrevailingStep1 = stepNumber == 1;
			IsPrevailingStep2 = stepNumber == 2;
		}

		SetTargetTitle();
		SetLimitControl();
	}

	protected override async Task<bool> SaveDataToTool()
	{
		bool isSuccess = await base.SaveDataToTool();

		if(!isSuccess)
		{
			return false;
		}

		// we need to save the free speed value of prevailing torque step1 to step 2
		// during saving instead of hijacking FreeSpeedPercentageChangedCommand
		ushort freeSpeedRpm = SpeedPercentToRpm(StepUiModel.FreeSpeed.Value);

		// Step 2 is written only from prevailing step 1, and only when the converted rpm differs
		// from the current step's FreeSpeed.
		if(IsPrevailingStep1 && (PsetStep.FreeSpeed != freeSpeedRpm))
		{
			// Assumes the second prevailing step sits at index 1 of the list received through
			// navigation.
			PsetStep? prevailingSecondStep = _steps[1];
			prevailingSecondStep.FreeSpeed = freeSpeedRpm;

			// In virtual mode the in-memory step is updated and true is returned without sending
			// any tool message.
			if(AppToolState.IsVirtualModeEnabled && AppToolState.VirtualMode is not null)
			{
				AppToolState.VirtualMode.Steps[1].FreeSpeed = freeSpeedRpm;
				return true;
			}
			else
			{
				// The second step's page id is taken as this step's id plus one, e.g. 21 gives 22.
				prevailingSecondStep.PageId = (ushort)(StepId + 1);
				isSuccess =
					(await SetToolMessage<PsetStep>(new PsetStepParser(), prevailingSecondStep, isSetPack: true
					)
					.ConfigureAwait(false)) != null;
			}
		}

		return isSuccess;
	}

	protected override bool AreFieldsValid()
	{
		// Delay steps skip the base checks, so only the target and the step position decide
		// validity.
		if(StepStrategy == Strategy.Delay)
		{
			return StepUiModel.Target.Validate() && !IsDelayStepAtFirstOrLast();
		}

		return base.AreFieldsValid();
	}

	private bool IsDelayStepAtFirstOrLast()
	{
		int stepCount = _steps.Count;
		// First and last mean index 0 and Count - 1, e.g. with four steps positions 0 and 3.
		int stepIndex = _steps.IndexOf(PsetStep);
		return ((stepIndex == 0) || (stepIndex == (stepCount - 1))) &&
			StepUiModel.Strategy.Value!.Id == (int)Strategy.Delay;
	}

	private void SetTargetTitle()
	{
		string targetName;

		if(IsPrevailingTorque)
		{
			// For prevailing torque the zone title, not the strategy, picks the target name; any
			// title other than the two zones falls back to torque.
			if(Title == LocalizationService.GetValue("PsetLandingPage_Cut_In_Zone"))
			{
				targetName = LocalizationService.GetValue("StepPage_Target_Cut_In_Angle");
			}
			else
			{
				targetName = (Title == LocalizationService.GetValue("PsetLandingPage_Prevailing_Zone")) ?
					LocalizationService.GetValue("StepPage_Target_Prevailing_Angle") :
					LocalizationService.GetValue("StepPage_Target_Torque");
			}
		}
		else
		{
			targetName = StepStrategy switch
			{
				Strategy.Torque => LocalizationService.GetValue("StepPage_Target_Torque"),
				Strategy.Angle => LocalizationService.GetValue("StepPage_Target_Angle"),
				Strategy.Delay => LocalizationService.GetValue("StepPage_Target"),
				_ => string.Empty
			};
		}

		// The unit comes from GetTargetSubTitle, e.g. the Torque strategy appends the torque unit
		// in parentheses after the name.
		TargetTitle = targetName + " " + GetTargetSubTitle();
		AppLogger.InformationLog("Target title : " + TargetTitle);
	}

	private string GetTargetSubTitle()
	{
		return StepStrategy switch
		{
			Strategy.Torque => $"({TorqueUnit})",
			Strategy.Angle => "(°)",
			Strategy.Delay => $"({LocalizationService.GetValue("Unit_Milli_Second")})",
			_ => string.Empty
		};
	}

	private void SetLimitControl()
	{
		// dafault value of CanShowAngleLimit is true, for single stage fastening
		CanShowAngleLimit = true;

		// Prevailing step 1 hides the angle limit; outside prevailing torque the torque limit is
		// shown only for the Torque strategy.
		if(IsPrevailingTorque)
		{
			// For prevailing torque, both need always to be shown
			CanShowTorqueLimitFirst = true;

			// Prevailing Step 1
			if(IsPrevailingStep1)
			{
				// show only torque dependent strategy
				CanShowAngleLimit = false;
			}
		}
		else
		{
			// show torque limit
			// there is no need to set the angle limit here as initial value is true,
			// as this is a single stage fastening
			CanShowTorqueLimitFirst = StepStrategy == Strategy.Torque;
		}
	}

	protected override void OnNavigationParameterReceived(IDictionary<string, object> parameters)
	{
		AppLogger.InformationLog("Navigation parameters received");
		base.OnNavigationParameterReceived(parameters);

		if(parameters.ContainsKey("Title"))
		{
			Title = (string)parameters["Title"];
		}

		if(parameters.ContainsKey("PsetSteps"))
		{
			var steps = (IEnumerable<IToolPage>)parameters["PsetSteps"];
			// Entries that are not PsetStep become null rather than being dropped, so list indexes
			// still match step positions.
			_steps = steps.Select(p => p as PsetStep).ToList();
		}

		// do not show strategy for prevailing torque
		if(IsPrevailingTorque || AppToolState.IsTubenutTool)
		{
			// The flag is never set back to true in this class once hidden.
			CanShowStrategy = false;
		}
	}
}
