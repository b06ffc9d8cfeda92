/*
 * Shows a popup that asks for a measured value within a given range and returns the entered text,
 * or null on cancel. The constructor reads the tool label and range from the parameters, builds
 * the validation rules, and binds the entry to the validated value. OK closes only when validation
 * passes.
 */
using CommunityToolkit.Maui.Views;
using InsightConnect.Common.Extensions;
using InsightConnect.DataServices.Validators;
using InsightConnect.Localization.Strings;
using InsightConnect.Models.Interfaces;
using InsightConnect.Models.UiModels;

namespace InsightConnect.Views.Popups;

public partial class CalibrateMeasurePopup : Popup<string>
{
	public ValidatableObject<string> ValidatableObject { get; private set; }

	public CalibrateMeasurePopup(IDictionary<string, object> parameters)
	{
		InitializeComponent();

		parameters.TryGetValue("ToolValue", out var toolValue);
		parameters.TryGetValue("MinValue", out var minValue);
		parameters.TryGetValue("MaxValue", out var maxValue);
		toolLabel.Text = $"{toolValue}";
		// The range must be set before the rules are built, because the bound checks and their
		// messages read it, e.g. 0.5 and 10.
		rangeEntry.MinValue = Convert.ToDouble(minValue);
		rangeEntry.MaxValue = Convert.ToDouble(maxValue);

		List<IValidationRule<string>> rules =
		[
			new RequiredValidator { ErrorMessage = string.Format(AppResource.Error_Common_Required, AppResource.CalibrationPage_Mode_Measured) },
			new NumberValidator { ErrorMessage = AppResource.Error_Common_Invalid_Number },
			new GreaterThanOrEqualToValidator { MinimumValue = rangeEntry.MinValue, ErrorMessage = string.Format(AppResource.Error_Common_GreaterEqual, rangeEntry.MinValue) },
			new LesserThanOrEqualToValidator { MaximumValue = rangeEntry.MaxValue, ErrorMessage = string.Format(AppResource.Error_Common_LesserEqual, rangeEntry.MaxValue) }
		];

		ValidatableObject = new ValidatableObject<string>();
		ValidatableObject.Validations.AddRange(rules, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
		rangeEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("ValidatableObject", source: this));
		rangeEntry.SetBinding(RangeEntry.ValueProperty, static (CalibrateMeasurePopup popup) => popup.ValidatableObject?.Value, source: this);
	}

	private void OK_Clicked(Object sender, EventArgs e)
	{
		// If any rule fails, the popup stays open.
		if (!rangeEntry.ValidatableObject.Validate())
		{
			return;
		}

		Dismiss(ValidatableObject.Value);
	}

	private void Cancel_Clicked(Object sender, EventArgs e)
	{
		Dismiss(null);
	}

	private void Dismiss(String? value)
	{
		// Any error from closing is rethrown by the handler passed to Await.
		CloseAsync(value).Await(ex => throw ex);
	}
}
