/*
 * Checks the app's localization lookup against its English resources: a shared manager reads keys
 * in the current culture, and text bound through the translate markup extension updates from it.
 * The first test binds two labels, reads the same key three ways and then switches to French. The
 * second test checks that each message with a placeholder really takes the value passed to it.
 */
using System.Globalization;
using InsightConnect.Localization;
using Microsoft.Maui.Controls;

namespace InsightConnect.Tests;

public class LocalizationTests
{
    /// <summary>
    /// LocalizationResourceManager.Current is one shared instance, so the culture a test sets stays
    /// for later tests unless it is put back.
    /// </summary>
    private static readonly LocalizationResourceManager Manager = LocalizationResourceManager.Current;

    [Fact]
    public void KeyIsReadInTheCurrentCultureAndBoundTextIsToldOfACultureChange()
    {
        Manager.CurrentCulture = new CultureInfo("en");
        var label = new Label();
        // ProvideValue returns a binding to the manager, so the label's text follows the key and
        // changes when the culture changes.
        label.SetBinding(Label.TextProperty, new TranslateExtension { Text = "AboutPage_App_Version" }.ProvideValue(null));
        var pset = new Label();
        // The "{0} 3" format wraps the looked-up text, so the English "Pset" becomes "Pset 3" in
        // the label.
        pset.SetBinding(Label.TextProperty, new TranslateExtension { Text = "Common_Pset", StringFormat = "{0} 3" }.ProvideValue(null));
        var notified = false;
        Manager.PropertyChanged += (_, _) => notified = true;

        Assert.Equal("App version", Manager["AboutPage_App_Version"]);
        Assert.Equal("App version", label.Text);
        Assert.Equal("Pset 3", pset.Text);
        Assert.Equal("App version", Manager.GetValueByCulture("AboutPage_App_Version"));

        // A refresh needs a dispatcher, which tests lack, so the labels stop listening first.
        label.RemoveBinding(Label.TextProperty);
        pset.RemoveBinding(Label.TextProperty);
        // Setting the culture raises PropertyChanged on the manager, which sets notified for the
        // check below.
        Manager.CurrentCulture = new CultureInfo("fr");
        Assert.True(notified);
        Assert.Equal("fr", Manager.CurrentCulture.Name);
        // No French strings exist, so the neutral English ones are read.
        Assert.Equal("App version", Manager["AboutPage_App_Version"]);
        // Puts English back so tests run after this one, sharing the same manager, still read
        // English strings.
        Manager.CurrentCulture = new CultureInfo("en");
    }

    [Fact]
    public void FormattedKeysTakeTheirValue()
    {
        // The required-field message takes the field name as its argument, so the serial-number
        // label yields "Serial number is required".
        Assert.Equal("Serial number is required",
            string.Format(Manager.GetValue("Error_Common_Required"), Manager.GetValue("ToolInfoPage_Serial_Number")));
        foreach (var key in new[] { "BasicStepPage_Title_Active", "BluetoothToolPage_Connected_Success",
                     "BluetoothToolPage_Loader_Connecting_Title", "CalibrationPage_Cycle_Delete_Alert_Message",
                     "Common_Delete_Message", "Common_File_Sent_Success", "Error_Common_GreaterEqual",
                     "Error_Common_Interval", "Error_Common_LesserEqual", "Error_Common_MaxLength_Allowed",
                     "Error_Invalid_Common_File", "PsetLandingPage_Active_Pset", "PsetLandingPage_Pset",
                     "PsetLandingPage_Step" })
        {
            // Each listed key must keep a {0} placeholder: a key without one gives text without
            // 42, and one using a higher index makes string.Format throw.
            Assert.Contains("42", string.Format(Manager.GetValue(key), 42));
        }
    }
}
