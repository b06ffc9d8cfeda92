/*
 * Checks the data-service layer: field validators, number and hex converters, tool-compatibility
 * checks, default tightening strategies, Wi-Fi channel lists and licence decryption. Each test
 * builds its inputs directly and asserts on the returned values. The shared state is limited to
 * the key-returning localization and a culture forced to invariant, so parsing and formatting give
 * the same result on any machine. The validators and the tool check report failures as message
 * keys, which the tests compare as plain strings.
 */
using System.Globalization;
using System.Security.Cryptography;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Enums.Wifi;
using InsightConnect.Common.Utils;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Helpers;
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Files;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Factory;
using InsightConnect.Models.PageParsers.QX.Pset;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.Tests;

public class DataServicesTests
{
    /// <summary>
    /// This localization yields the key itself as the message, so refusals compare as key names
    /// such as "Error_File_Load_Invalid_ToolType".
    /// </summary>
    private readonly KeyLocalization _localization = KeyLocalization.Instance;

    /// <summary>
    /// Without the invariant culture, "-12.5" might not parse and "Saving 33.33%" could be
    /// formatted with a comma, depending on the machine.
    /// </summary>
    public DataServicesTests() => CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

    [Fact]
    public void FieldValidatorsPassAndFailAtTheirEdges()
    {
        Assert.True(new RequiredValidator().Check("a"));
        // Whitespace-only text counts as missing, as do null and empty.
        Assert.All(new[] { null, "", "  " }, v => Assert.False(new RequiredValidator().Check(v)));

        Assert.True(new NumberValidator().Check("-12.5"));
        // A thousands separator makes the text invalid, so "1,000" fails.
        Assert.All(new[] { null, "", "12a", "1,000" }, v => Assert.False(new NumberValidator().Check(v)));

        Assert.True(new DecimalValidator().Check("-3"));
        // Only whole numbers as written pass; even "5.0" fails.
        Assert.All(new[] { "5.0", "5.5", "x" }, v => Assert.False(new DecimalValidator().Check(v)));

        Assert.True(new GreaterThanOrEqualToValidator { MinimumValue = 5 }.Check("5"));
        // Both bounds are inclusive, and text that is not a number fails rather than throwing.
        Assert.All(new[] { "4.99", "x" }, v => Assert.False(new GreaterThanOrEqualToValidator { MinimumValue = 5 }.Check(v)));
        Assert.True(new LesserThanOrEqualToValidator { MaximumValue = 10 }.Check("10"));
        Assert.All(new[] { "10.01", "x" }, v => Assert.False(new LesserThanOrEqualToValidator { MaximumValue = 10 }.Check(v)));

        // 40 passes and 30 fails with an interval of 20, so a value must be a multiple of the
        // interval.
        Assert.True(new IntervalValidator { Interval = 20 }.Check("40"));
        Assert.False(new IntervalValidator { Interval = 20 }.Check("30"));

        Assert.True(new IpValidator().Check("192.168.0.255"));
        // An address needs exactly four dot-separated parts, each a number from 0 to 255.
        Assert.All(new[] { null, "10.1", "1.2.3.256", "1.2.3.-4", "a.b.c.d", "1.2.3.4.5" }, v => Assert.False(new IpValidator().Check(v)));

        Assert.True(new MaxLengthValidator { MaximumLength = 3 }.Check("abc"));
        Assert.False(new MaxLengthValidator { MaximumLength = 3 }.Check("abcd"));

        // The check fails when the text is already in ItemsList, and passes for a new name.
        var duplicate = new DuplicateValidator<string> { ItemsList = ["pset1", "backup"] };
        Assert.False(duplicate.Check("pset1"));
        Assert.True(duplicate.Check("pset2"));

        var file = new FileDetailValidator { FileExtension = ".dat" };
        // The extension match ignores case, and a null detail fails.
        Assert.True(file.Check(new FileDetail { FilePath = "/x/licence.DAT" }));
        Assert.False(file.Check(new FileDetail { FilePath = "/x/licence.pem" }));
        Assert.False(file.Check(null));
    }

    [Fact]
    public void RangeValidatorNamesTheFirstBrokenRule()
    {
        var range = new RangeValidator(_localization) { MinimumValue = 1, MaximumValue = 99, NoDecimal = true };

        Assert.True(range.Check("99"));
        Assert.Null(range.ErrorMessage);
        // Each input breaks exactly one rule, in this order: not a number, has decimals, below the
        // minimum, above the maximum. The message therefore names the first rule broken.
        Assert.Equal(new[] { "Error_Common_Invalid_Number", "Error_Common_NoDecimal", "Error_Common_GreaterEqual", "Error_Common_LesserEqual" },
            new[] { "", "5.5", "0", "100" }.Select(v => range.Check(v) ? null : range.ErrorMessage));
    }

    [Fact]
    public void ConvertersRoundFormatAndParse()
    {
        // Midpoints round away from zero, so -2.5 becomes -3 and 2.345 becomes 2.35.
        Assert.Equal(2.35, 2.345.RoundOff(2));
        Assert.Equal(-3, NormaliseValue.RoundOff(-2.5, 0));

        // Bytes are written as uppercase hex pairs joined by the separator.
        Assert.Equal("0A:FF", new byte[] { 0x0A, 0xFF }.GetHexString(":"));
        Assert.Null(StringConverter.GetHexString(null, ":"));
        Assert.Equal(new byte[] { 0x0A, 0xFF }, StringConverter.GetBytesFromHexString("0aFF"));
        // Hex input of odd length throws a FormatException; letter case does not matter.
        Assert.Throws<FormatException>(() => StringConverter.GetBytesFromHexString("0AF"));
        Assert.Equal("0x40000", StringConverter.GetHexStringFromValue(262144));

        // The percentage of 1 out of 3 is 33% with no decimals by default, or 33.33% with two. A
        // total of 0 gives "0%" instead of a division error.
        Assert.Equal("Saving 33%", StringConverter.GetTitleWithPercentage("Saving", 1, 3));
        Assert.Equal("Saving 33.33%", "Saving".GetTitleWithPercentage(1, 3, 2));
        Assert.Equal("Saving 0%", StringConverter.GetTitleWithPercentage("Saving", 0, 0));

        // 4.35 s gives 4350 ms, which must survive the cast to ushort.
        Assert.Equal(4350, (ushort)TimeConverter.ConvertSecondsToMillisecond(4.35));
        Assert.Equal(1.5, TimeConverter.ConvertMillisecondToSeconds(1500));
    }

    /// <summary>
    /// This baseline status serves as both backup and live tool; each refusal case changes a single
    /// field of the backup.
    /// </summary>
    private static CurrentStatus QxStatus() => new(null)
    {
        DisplayVersion = new Version(130, 2), RadioVersion = new Version(3, 1), ToolType = 4, ToolMaxTorque = 20,
        MotorMaxSpeed = 20000, QXFeature = 1, WirelessPresentFlag = true
    };

    [Fact]
    public void ToolValidatorAcceptsOnlyAMatchingTool()
    {
        var validator = new ToolValidator(_localization);
        var factoryA = new FactoryA { ModelNumber = "QXW0200" };
        // The live tool always stays at the baseline, and the helper also asserts that a message
        // comes back exactly when the tool is refused.
        string? Refusal(Action<CurrentStatus> change, bool checkWireless = true)
        {
            var backup = QxStatus();
            change(backup);
            var (isValid, message) = validator.IsValidToolForLoad(backup, QxStatus(), factoryA, factoryA, checkWireless);
            Assert.Equal(isValid, message is null);
            return message;
        }

        Assert.Null(Refusal(_ => { }));
        // The wireless flag is only compared when checkWireless is true.
        Assert.Null(Refusal(s => s.WirelessPresentFlag = false, checkWireless: false));
        Assert.Equal("Error_File_Load_Invalid_ToolType", Refusal(s => s.DisplayVersion = new Version(120, 0)));
        Assert.Equal("Error_File_Load_Invalid_ToolType", Refusal(s => s.ToolType = 1));
        Assert.Equal("Error_File_Load_Invalid_Max_Torque", Refusal(s => s.ToolMaxTorque = 40));
        Assert.Equal("Error_File_Load_Invalid_Motor", Refusal(s => s.MotorMaxSpeed = 27000));
        Assert.Equal("Error_File_Load_Invalid_QX_Feature", Refusal(s => s.QXFeature = 0));
        Assert.Equal("Error_File_Load_Invalid_Wireless", Refusal(s => s.WirelessPresentFlag = false));

        // A tool of unknown generation is refused even against an identical backup.
        var unknown = QxStatus();
        unknown.DisplayVersion = new Version(150, 0);
        Assert.False(validator.IsValidToolForLoad(unknown, unknown, factoryA, factoryA, true).Item1);

        // A legacy backup keeps its pset capacity: one-pset files fit one-pset tools only.
        var legacy = QxStatus();
        legacy.DisplayVersion = new Version(3, 0);
        // A file from a one-pset legacy tool loads into a QXN tool but not into a QXW one. A null
        // legacy type is refused outright.
        var onePsetFile = DefaultStrategies.GetFactoryAFromLegacyToolType("LegacyWithOnePset");
        Assert.True(validator.IsValidToolForLoad(legacy, legacy, onePsetFile, new FactoryA { ModelNumber = "QXN100" }, true).Item1);
        Assert.False(validator.IsValidToolForLoad(legacy, legacy, onePsetFile, new FactoryA { ModelNumber = "QXW100" }, true).Item1);
        Assert.False(validator.IsValidToolForLoad(legacy, legacy, DefaultStrategies.GetFactoryAFromLegacyToolType(null), factoryA, true).Item1);

        var otherRadio = QxStatus();
        // The radio versions of the two statuses must be equal.
        otherRadio.RadioVersion = new Version(4, 0);
        Assert.True(validator.IsValidRadioVersion(QxStatus(), QxStatus()));
        Assert.False(validator.IsValidRadioVersion(otherRadio, QxStatus()));

        ToolInformation Rts(string model) => new() { ModelNumber = model, ToolFamily = ToolFamily.Revolution };
        // The model match ignores letter case and the differing tail here. 0600 against 0240 is
        // refused as a tool-type mismatch, and null models never match.
        Assert.True(validator.IsValidRtsToolForLoad(Rts("RHTC0240CR5A0"), Rts("rhtc0240XX")).Item1);
        Assert.Equal((false, "Error_File_Load_Invalid_ToolType"), validator.IsValidRtsToolForLoad(Rts("RHTC0600CR5A0"), Rts("RHTC0240CR5A0")));
        Assert.False(validator.IsValidRtsToolForLoad(Rts(null), Rts(null)).Item1);
    }

    /// <summary>The ranges the step pages validate, with speeds in percent of the motor and the timeout in seconds.</summary>
    private static void AssertWithinStepLimits(PsetStep step, uint motorMaxSpeed, float toolMaxTorque)
    {
        // Speeds are stored in motor units and checked in percent: 10000 on a 20000 motor is 50.
        var freeSpeed = step.FreeSpeed * 100.0 / motorMaxSpeed;
        Assert.InRange(freeSpeed, 10, 110);
        // The shift-down speed may not exceed the free speed or 100 %.
        Assert.InRange(step.ShiftDownSpeed * 100.0 / motorMaxSpeed, 10, Math.Min(100, freeSpeed));
        // Acceleration is stored as a fraction, so 0.05 to 1 maps to 5 to 100 %.
        Assert.InRange(step.Acceleration * 100, 5, 100);
        // StepTimeOut is in milliseconds; 65000 is the largest timeout allowed.
        Assert.InRange(step.StepTimeOut / 1000.0, 1, 65);
        // The torque high limit may reach 120 % of the tool's maximum torque.
        Assert.InRange(step.TorqueHightLimit, 0.01f, toolMaxTorque * 1.2f);
        switch (step.Strategy)
        {
            case Strategy.Torque:
                Assert.InRange(step.Target, 0.01f, toolMaxTorque);
                Assert.InRange(step.TorqueHightLimit, step.Target, toolMaxTorque * 1.2f);
                Assert.InRange(step.TorqueLowLimit, 0, step.Target);
                Assert.InRange(step.Threshold, 0, step.Target);
                Assert.InRange(step.ShiftDownPoint, 0, step.Target);
                Assert.InRange(step.AngleHighLimit, 1, 32000);
                Assert.InRange(step.AngleLowLimit, 0, Math.Min(step.AngleHighLimit, 31999));
                break;
            case Strategy.Angle:
                Assert.InRange(step.Target, 1, 32000);
                Assert.InRange(step.AngleHighLimit, step.Target, 35200);
                Assert.InRange(step.AngleLowLimit, 0, step.Target);
                // For angle steps the torque low limit must stay at least 0.01 below the high
                // limit.
                Assert.InRange(step.TorqueLowLimit, 0, Math.Min(toolMaxTorque, step.TorqueHightLimit - 0.01f));
                Assert.InRange(step.Threshold, 0, Math.Min(step.TorqueHightLimit, toolMaxTorque));
                Assert.InRange(step.ShiftDownPoint, 0, Math.Min(step.TorqueHightLimit, toolMaxTorque));
                break;
            case Strategy.Delay:
                Assert.InRange(step.Target, 100, 30000);
                break;
            default:
                // Any strategy other than the three above fails the test.
                Assert.Fail($"Unexpected strategy {step.Strategy}");
                break;
        }
    }

    /// <summary>
    /// Runs once for a small tool and once for a large one, so the limits are checked at both ends.
    /// </summary>
    [Theory]
    [InlineData(20000u, 2f)]
    [InlineData(27000u, 120f)]
    public void DefaultStrategiesStayWithinTheToolsLimits(uint motorMaxSpeed, float toolMaxTorque)
    {
        // The 5 passed here becomes each setting's ConfigurationId.
        var (torqueSetting, torqueStep) = DefaultStrategies.GetTorqueStrategy(motorMaxSpeed, 5, toolMaxTorque);
        var (angleSetting, angleStep) = DefaultStrategies.GetAngleStrategy(motorMaxSpeed, 5, toolMaxTorque);
        var (prevailingSetting, prevailingSteps) = DefaultStrategies.GetPrevailingTorqueStrategy(motorMaxSpeed, toolMaxTorque, 5);
        var delayStep = DefaultStrategies.GetDelayStep(motorMaxSpeed, toolMaxTorque);

        Assert.Equal((Strategy.Torque, Strategy.Angle, Strategy.Delay), (torqueStep.Strategy, angleStep.Strategy, delayStep.Strategy));
        // The prevailing-torque strategy is three steps in a fixed order: two angle steps, then a
        // torque step.
        Assert.Equal(new[] { Strategy.Angle, Strategy.Angle, Strategy.Torque }, prevailingSteps.Select(s => s.Strategy));
        foreach (var step in prevailingSteps.Append(torqueStep).Append(angleStep).Append(delayStep))
        {
            AssertWithinStepLimits(step, motorMaxSpeed, toolMaxTorque);
            Assert.Equal(Direction.CW, step.Direction);
        }

        foreach (var setting in new[] { torqueSetting, angleSetting, prevailingSetting })
        {
            Assert.Equal(5, setting.ConfigurationId);
            // ProgrammedSteps counts one step more than NumberOfTighteningSteps.
            Assert.Equal(setting.NumberOfTighteningSteps + 1, setting.ProgrammedSteps);
        }
        Assert.False(ToolUtil.IsPrevailingTorque(torqueSetting.TighteningMode, torqueSetting.NumberOfTighteningSteps));
        Assert.True(ToolUtil.IsPrevailingTorque(prevailingSetting.TighteningMode, prevailingSetting.NumberOfTighteningSteps));

        // Reverse steps: tubenut tools reverse by a torque of 1 to 10 % of the tool at 10 to 30 %
        // speed, other tools by angle; both sit on the reverse page and turn counter-clockwise.
        var tubenutReverse = DefaultStrategies.GetReverseStep(true, toolMaxTorque);
        var reverse = DefaultStrategies.GetReverseStep(false, toolMaxTorque);
        AssertWithinStepLimits(tubenutReverse, motorMaxSpeed, toolMaxTorque);
        AssertWithinStepLimits(reverse, motorMaxSpeed, toolMaxTorque);
        Assert.Equal((Strategy.Torque, Strategy.Angle), (tubenutReverse.Strategy, reverse.Strategy));
        // For a tool maximum of 120, the tubenut reverse torque must be between 1.2 and 12.
        Assert.InRange(tubenutReverse.Target, toolMaxTorque * 0.01f, toolMaxTorque * 0.1f);
        Assert.InRange(tubenutReverse.FreeSpeed * 100.0 / motorMaxSpeed, 10, 30);
        // Both reverse steps use step id 9 and turn counter-clockwise.
        Assert.All(new[] { tubenutReverse, reverse }, s => Assert.Equal(((byte)9, Direction.CCW), (s.StepId, s.Direction)));
    }

    [Fact]
    public void WifiChannelsFollowTheBand()
    {
        var wifiHelper = new WifiHelper();
        var twoFour = wifiHelper.GetWifiChannels(ToolFamily.QX).ToList();
        var five = wifiHelper.GetWifiChannels(ToolFamily.QX, BandType.Five_Ghz).ToList();

        // With no band given, the 2.4 GHz list is returned: channels 1 to 13 in order.
        Assert.Equal(Enumerable.Range(1, 13), twoFour);
        Assert.All(five, c => Assert.InRange(c, 36, 165));
        Assert.Contains(36, five);
        Assert.Contains(165, five);
        // Dual band returns the 2.4 GHz channels followed by the 5 GHz ones.
        Assert.Equal(twoFour.Concat(five), wifiHelper.GetWifiChannels(ToolFamily.QX, BandType.Dual));
        // A Revolution tool has no Wi-Fi channels.
        Assert.Empty(wifiHelper.GetWifiChannels(ToolFamily.Revolution));
    }

    [Fact]
    public void LicenceFilesThatCannotBeDecryptedAreRefused()
    {
        var path = Path.GetTempFileName();
        try
        {
            // Random content is tried both below and above 16 bytes. Either way decryption must
            // throw a CryptographicException or a subtype.
            foreach (var size in new[] { 10, 200 })
            {
                File.WriteAllBytes(path, RandomNumberGenerator.GetBytes(size));
                Assert.ThrowsAny<CryptographicException>(() => new LicenseHelper().DecryptFile(path, "<license-passphrase>"));
            }
        }
        finally
        {
            // The temporary file is deleted even when an assertion fails.
            File.Delete(path);
        }
    }
}
