/*
 * Takes a four-character code from four single-character entries taken from the template, each
 * checked against the Regex pattern. After every text change it moves focus to the next entry or
 * clears the bad input, then recomputes IsValid and Passcode. Passcode stays empty until all four
 * characters match, and then it is their joined text.
 */
using System.Text.RegularExpressions;
using Microsoft.Maui.Controls;

namespace InsightConnect.Views;

public partial class PasscodeView : ContentView
{
    public static readonly BindableProperty IsValidProperty = BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(PasscodeView), false, BindingMode.TwoWay);

    public static readonly BindableProperty PasscodeProperty = BindableProperty.Create(nameof(Passcode), typeof(string), typeof(PasscodeView), default, BindingMode.OneWayToSource);

    /// <summary>
    /// The default pattern matches exactly one hex digit, so each entry is tested on its own.
    /// </summary>
    public static readonly BindableProperty RegexProperty = BindableProperty.Create(nameof(Regex), typeof(string), typeof(PasscodeView), "^([A-Fa-f0-9])$");

    private Entry _firstEntry;
    private Entry _secondEntry;
    private Entry _thirdEntry;
    private Entry _fourthEntry;

    public PasscodeView()
	{
		InitializeComponent();
    }

    public bool IsValid
    {
        get => (bool)GetValue(IsValidProperty);
        set => SetValue(IsValidProperty, value);
    }

    public string Passcode
    {
        get => (string)GetValue(PasscodeProperty);
        set => SetValue(PasscodeProperty, value);
    }

    public string Regex
    {
        get => (string)GetValue(RegexProperty);
        set => SetValue(RegexProperty, value);
    }

    /// <summary>
    /// Expects the template to define all four named entries; the last is chained to null so focus
    /// stops there.
    /// </summary>
    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        _firstEntry = GetTemplateChild("firstEntry") as Entry;
        _secondEntry = GetTemplateChild("secondEntry") as Entry;
        _thirdEntry = GetTemplateChild("thirdEntry") as Entry;
        _fourthEntry = GetTemplateChild("fourthEntry") as Entry;

        SubscribeEntryTextChanged(_firstEntry, _secondEntry);
        SubscribeEntryTextChanged(_secondEntry, _thirdEntry);
        SubscribeEntryTextChanged(_thirdEntry, _fourthEntry);
        SubscribeEntryTextChanged(_fourthEntry, null);
    }

    private void SubscribeEntryTextChanged(Entry currentEntry, Entry nextEntry)
    {
        currentEntry.TextChanged += (s, e) =>
        {
            // Pasting or typing a second character puts back the old text; that write raises
            // TextChanged again, and the nested call does the recount.
            if (e.NewTextValue?.Length > 1)
            {
                currentEntry.Text = e.OldTextValue;
                return;
            }

            if (e.NewTextValue?.Length > 0)
            {
                var isValidHexValue = IsValidHexValue(e.NewTextValue);
                if (isValidHexValue)
                {
                    nextEntry?.Focus();
                }
                else
                {
                    // Clearing raises TextChanged again with empty text, which skips validation
                    // and recomputes the state.
                    currentEntry.Text = string.Empty;
                }
            }

            // IsValid must be set first, because GetPasscode reads it to decide between empty and
            // joined text.
            IsValid = IsValidatePasscode();
            Passcode = GetPasscode();
        };
    }

    private bool IsValidHexValue(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return false;
        }

        // Whitespace and null are rejected above; a new Regex is built on each call from the
        // current pattern.
        return new Regex(Regex).Match(input).Success;
    }

    private bool IsValidatePasscode()
    {
        if (IsValidHexValue(_firstEntry.Text)
            && IsValidHexValue(_secondEntry.Text)
            && IsValidHexValue(_thirdEntry.Text)
            && IsValidHexValue(_fourthEntry.Text))
        {
            return true;
        }

        return false;
    }

    private string GetPasscode()
    {
        if (!IsValid)
        {
            return string.Empty;
        }

        // For example, entries "A", "1", "f" and "0" give "A1f0".
        return _firstEntry.Text + _secondEntry.Text + _thirdEntry.Text + _fourthEntry.Text;
    }
}
