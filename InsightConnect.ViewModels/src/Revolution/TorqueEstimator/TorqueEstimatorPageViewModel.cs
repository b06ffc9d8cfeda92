/*
 * Estimates a torque level for each of four joint types from a target torque, a tool model and a
 * bolt size, and passes the chosen level on to the pset page. Picking a tool sets the allowed
 * target range and its validator, then rebuilds the bolt list. Picking a bolt or changing the
 * target recomputes every joint from that tool's and bolt's coefficients and refreshes whether
 * Apply can run. On navigation the tool comes from the connected tool's model number, or the first
 * model is used in virtual mode. Joints and SelectedJoint carry the results from the calculation
 * to Apply.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Helpers;
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Interfaces;
using InsightConnect.Models.UiModels;

namespace InsightConnect.ViewModels.Revolution.TorqueEstimator
{
    public partial class TorqueEstimatorPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Holds the connected tool's reported information, which is read only in OnNavigatedTo.
        /// </summary>
        private readonly IAppToolState _appToolState;

        /// <summary>
        /// Entered target torque as text; its validators are replaced each time a tool is picked,
        /// so its range follows the selected tool.
        /// </summary>
        [ObservableProperty]
        private ValidatableObject<string>? _targetTorque;

        [ObservableProperty]
        private RangeModel? _targetRange;

        [ObservableProperty]
        private TitleId? _selectedTool;

        [ObservableProperty]
        private TitleId? _selectedBolt;

        [ObservableProperty]
        private ObservableCollection<TitleId>? _toolModels;

        [ObservableProperty]
        private ObservableCollection<TitleId>? _boltSizes;

        /// <summary>
        /// Four joint rows whose Id, Value and switch are rewritten in place by SetJointValue; the
        /// Id carries the level handed to the next page.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<TitleValueSwitch>? _joints;

        [ObservableProperty]
        private TitleValueSwitch? _selectedJoint;

        public TorqueEstimatorPageViewModel(INavigationService navigationService, ICommunicator communicator, IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService, IAppToolState appToolState)
            : base(navigationService, communicator, alertService, appLogger, localizationService)
        {
            _appToolState = appToolState;

            // Create a list of Tool Models
            ToolModels = new ObservableCollection<TitleId>(ToolHelper.GetToolTypes(ToolFamily.Revolution));
            BoltSizes = new ObservableCollection<TitleId>();
            // The target starts at 10 but has no validators until a tool is selected.
            TargetTorque = new ValidatableObject<string>
            {
                Value = "10"
            };
            // Every row starts switched on and with no level; CalculateJoints fills the levels in.
            Joints = new ObservableCollection<TitleValueSwitch>
            {
                new() { Id = 1, Title = LocalizationService.GetValue("TorqueEstimatorPage_Soft_Joint"), SwitchValue = true },
                new() { Id = 2, Title = LocalizationService.GetValue("TorqueEstimatorPage_Medium_Soft_Joint"), SwitchValue = true },
                new() { Id = 3, Title = LocalizationService.GetValue("TorqueEstimatorPage_Medium_Hard_Joint"), SwitchValue = true },
                new() { Id = 4, Title = LocalizationService.GetValue("TorqueEstimatorPage_Hard_Joint"), SwitchValue = true }
            };
            // The second row is preselected.
            SelectedJoint = Joints[1];
        }

        [RelayCommand]
        private void ToolSelected()
        {
            AppLogger.InformationLog("Tool selected : " + SelectedTool?.Title);
            // The order matters: SetTargetValidationRules reads the TargetRange set here, and the
            // bolt list is rebuilt last so the bolt choice matches the new tool.
            SetTargetRange();
            SetTargetValidationRules();
            InitialiseBoltSizeItems();
        }

        [RelayCommand]
        private void BoltSelected()
        {
            // Without a bolt there are no coefficients to look up, so nothing is recalculated.
            if (SelectedBolt == null)
                return;

            AppLogger.InformationLog("Bolt selected : " + SelectedBolt.Title);
            CalculateJoints();
        }

        [RelayCommand]
        private void TargetChanged()
        {
            AppLogger.InformationLog("Target torque value entered : " + TargetTorque?.Value);
            CalculateJoints();
        }

        [RelayCommand(CanExecute = nameof(CanExecuteApplyButton))]
        private async Task Apply()
        {
            AppLogger.InformationLog("Apply button clicked");

            // A joint whose level fell outside 1 to 40 is switched off, and Apply does nothing for
            // it.
            if (!SelectedJoint!.SwitchValue)
                return;

            AppLogger.InformationLog("Selected " + SelectedJoint.Title + " & Torque level : " + SelectedJoint.Value);

            // The joint Id, which SetJointValue set to the computed level, is what the next page
            // receives as "Torque".
            var navigationParameters = new Dictionary<string, object>
            {
                { "Torque", SelectedJoint.Id }
            };

            await NavigationService.NavigateAsync("EstimatorPsetPage", navigationParameters);
        }

        private bool CanExecuteApplyButton()
        {
            // Apply stays disabled in virtual mode, whatever the inputs are.
            if (IsToolConnected == false)
                return false;

            // IsValid reflects the last validation, which CalculateJoints runs before it notifies
            // this check.
            return TargetTorque!.IsValid && SelectedBolt != null && SelectedTool != null;
        }

        private void CalculateJoints()
        {
            var jointHard20 = 0;
            var jointSoft20 = 0;
            var jointSoft50 = 0;
            var jointHard50 = 0;

            // If the input is invalid or incomplete, all four levels stay 0, so every row becomes
            // "<" plus the prefix plus "1" and is switched off.
            if (TargetTorque!.Validate() && SelectedBolt != null && SelectedTool != null)
            {
                var (coefficientA, coefficientB) = GetCoefficients();
                // If parsing fails, torque stays 0.
                double.TryParse(TargetTorque.Value, out var torque);

                // Each row uses its own denominator: row 0 uses 0.4, row 1 uses 0.67, row 2 uses 1
                // and row 3 uses 1.67, as the SetJointValue calls below assign them.
                jointHard20 = GetJoint(torque, coefficientA, coefficientB, 0.4);
                jointHard50 = GetJoint(torque, coefficientA, coefficientB, 1.67);
                jointSoft20 = GetJoint(torque, coefficientA, coefficientB, 0.67);
                jointSoft50 = GetJoint(torque, coefficientA, coefficientB, 1);
            }

            SetJointValue(0, jointHard20);
            SetJointValue(1, jointSoft20);
            SetJointValue(2, jointSoft50);
            SetJointValue(3, jointHard50);

            // The results change what Apply depends on, so its CanExecute is queried again.
            ApplyCommand.NotifyCanExecuteChanged();
        }

        private int GetJoint(double torque, int coefficientA, double coefficientB, double denominator)
        {
            // The level is (torque / denominator − A + B) / B, truncated toward zero. For example,
            // tool 1 with bolt 6 has A 8 and B 0.333. With torque 10 and denominator 0.67, 10/0.67
            // ≈ 14.93, minus 8 plus 0.333 ≈ 7.26, and divided by 0.333 ≈ 21.8, which gives 21.
            return (int)((torque / denominator - coefficientA + coefficientB) / coefficientB);
        }

        private void InitialiseBoltSizeItems()
        {
            // The old sizes are cleared before the new tool's sizes are added.
            BoltSizes!.Clear();
            var boltSizes = new List<int>();

            // Tool ids 1 to 4 each map to two to four bolt sizes; these are the same ids handled
            // in GetCoefficients and SetTargetRange.
            switch (SelectedTool!.Id)
            {
                case 1:
                    boltSizes.Add(6); boltSizes.Add(8);
                    break;
                case 2:
                    boltSizes.Add(8); boltSizes.Add(10);
                    break;
                case 3:
                    boltSizes.Add(10); boltSizes.Add(12); boltSizes.Add(14);
                    break;
                case 4:
                    boltSizes.Add(12); boltSizes.Add(14); boltSizes.Add(16); boltSizes.Add(18);
                    break;
            }

            for (var i = 0; i < boltSizes.Count; i++)
            {
                var boltSize = boltSizes[i];
                // Id is the numeric size, which GetCoefficients matches; Title shows it as "M6",
                // "M8" and so on.
                BoltSizes.Add(new TitleId
                {
                    Id = boltSize,
                    Title = $"M{boltSize}"
                });
            }

            // The first size for the new tool becomes the default selection.
            SelectedBolt = BoltSizes.First();
        }

        private void SetJointValue(int index, int jointValue)
        {
            var joint = Joints![index];
            var levelPrefix = ToolConstants.RtsTorqueLevelUnit;
            
            // A level below 1 or above 40 is shown as out-of-range text, gets Id 0 and is switched
            // off so Apply ignores it; a computed 52, for example, shows ">" plus the prefix plus
            // "40".
            if (jointValue < 1)
            {
                joint.Id = 0;
                joint.Value = "<" + levelPrefix + "1";
                joint.SwitchValue = false;
            }
            else if (jointValue > 40)
            {
                joint.Id = 0;
                joint.Value = ">" + levelPrefix + "40";
                joint.SwitchValue = false;
            }
            else
            {
                joint.Id = jointValue;
                joint.Value = levelPrefix + jointValue;
                joint.SwitchValue = true;
            }

            // Writing the same object back through the indexer makes the ObservableCollection
            // raise a Replace change, so bound views refresh the row.
            Joints[index] = joint;
        }

        private (int coefficientA, double coefficientB) GetCoefficients()
        {
            // A is the offset subtracted in GetJoint and B the step per level; a tool and bolt
            // pair not listed here falls through to (0, 0).
            switch (SelectedTool!.Id)
            {
                case 1:
                    if (SelectedBolt!.Id == 6)
                        return (8, 0.333);
                    
                    if (SelectedBolt!.Id == 8)
                        return (12, 0.333);
                    break;
                case 2:
                    if (SelectedBolt!.Id == 8)
                        return (12, 0.975);
                    
                    if (SelectedBolt!.Id == 10)
                        return (22, 0.975);
                    break;
                case 3:
                    if (SelectedBolt!.Id == 10)
                        return (30, 2.31);
                    
                    if (SelectedBolt!.Id == 12)
                        return (40, 2.31);
                    
                    if (SelectedBolt!.Id == 14)
                        return (50, 2.31);
                    break;
                case 4:
                    if (SelectedBolt!.Id == 12)
                        return (60, 2.05);
                    
                    if (SelectedBolt!.Id == 14)
                        return (70, 2.56);
                    
                    if (SelectedBolt!.Id == 16)
                        return (80, 3.08);
                    
                    if (SelectedBolt!.Id == 18)
                        return (90, 3.46);
                    break;
            }

            return (0, 0);
        }

        private void SetTargetRange()
        {
            // A new RangeModel is created for each tool pick; tool 1, for example, allows 8 to 25,
            // and an id outside 1 to 4 gives a range of 0 to 0.
            TargetRange = new RangeModel();

            (double min, double max) = SelectedTool!.Id switch
            {
                1 => (8, 25),
                2 => (12, 60),
                3 => (30, 140),
                4 => (60, 225),
                _ => (0, 0)
            };

            TargetRange.MinValue = min;
            TargetRange.MaxValue = max;
        }

        private void SetTargetValidationRules()
        {
            // Clearing first keeps exactly one RangeValidator, matched to the current tool.
            TargetTorque!.Validations.Clear();
            TargetTorque.Validations.Add(new RangeValidator(LocalizationService)
            {
                MinimumValue = TargetRange!.MinValue,
                MaximumValue = TargetRange.MaxValue
            });
        }

        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();

            if (IsToolConnected)
            {
                var toolInformation = _appToolState.ToolInformation;

                if(toolInformation != null)
                {
                    // The model number needs at least six characters; its first six are compared
                    // with tool titles ignoring case, and no match leaves SelectedTool null.
                    if (toolInformation.ModelNumber?.Length >= 6)
                    {
                        // Extract current model from model number received from tool response.
                        // Ex: RHTC0240CR5A0 - Format of model number from tool.
                        var currentModel = toolInformation.ModelNumber.Substring(0, 6);
                        SelectedTool = ToolModels?.FirstOrDefault(t =>
                            t.Title.Equals(currentModel, StringComparison.OrdinalIgnoreCase));
                    }
                }
            }
            else
            {
                AppLogger.InformationLog("Virtual mode turned ON");

                // With no tool connected, the first model from ToolHelper is selected so the page
                // can still be used.
                SelectedTool = ToolModels?.First();
            }
        }
    }
}
