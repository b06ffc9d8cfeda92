/*
 * Tests the app's value converters against the values its pages bind. The constructor registers an
 * AppToolState and a LocalizationService as the running app's services, and puts three distinct
 * colours into the application resources. Each test then calls Convert directly. The speed test
 * also changes the shared tool state between calls to show the result following it.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using InsightConnect.Common.Enums;
using InsightConnect.Converters;
using InsightConnect.DataServices.ToolCommunication;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Localization.Strings;
using InsightConnect.Models.PageParsers.ClutchTool;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Factory;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace InsightConnect.Tests;

/// <summary>
/// The app's converters on the values its pages bind. The converters read colours from the
/// application resources and services from the running app, so each test sets both up.
/// </summary>
public class AppConverterTests
{
    /// <summary>
    /// Registered as the IAppToolState singleton, so changes a test makes through this field are
    /// what the converters see through the service provider.
    /// </summary>
    private readonly AppToolState _toolState = new();

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with an empty tool state and
    /// a fresh Application.
    /// </summary>
    public AppConverterTests()
    {
        var services = new ServiceCollection()
            .AddSingleton<IAppToolState>(_toolState)
            .AddSingleton<ILocalizationService>(new LocalizationService())
            .BuildServiceProvider();
        IPlatformApplication.Current = new TestPlatformApplication(services);
        var application = new Application();
        // The three colours differ, so each assertion shows which key the converter looked up:
        // Green for a pass, Primary (red) for a fail or a non-result, and Neutral (blue) for the
        // Revolution special cases.
        application.Resources["Green"] = Colors.Green;
        application.Resources["Primary"] = Colors.Red;
        application.Resources["Neutral"] = Colors.Blue;
        Application.Current = application;
    }

    [Fact]
    public void EorStatusShowsPassFailAndRevolutionSpecialCases()
    {
        var color = new EorStatusColorConverter();
        var icon = new EorStatusIconConverter();
        object Color(object eor) => color.Convert(eor, typeof(Color), null, CultureInfo.InvariantCulture);
        object Icon(object eor) => icon.Convert(eor, typeof(string), null, CultureInfo.InvariantCulture);

        var qxPass = new Eor { IsPassCycle = true };
        Assert.Equal(Colors.Green, Color(qxPass));
        Assert.Equal("eor_check.png", Icon(qxPass));

        var clutchFail = new ClutchEor { IsPassCycle = false };
        Assert.Equal(Colors.Red, Color(clutchFail));
        Assert.Equal("eor_cross.png", Icon(clutchFail));

        // Full power and neutral direction win over a pass.
        var fullPower = new RtsEor { Direction = Direction.CW, IsFullPower = true, IsPassCycle = true };
        Assert.Equal(Colors.Blue, Color(fullPower));
        Assert.Equal("infinity.png", Icon(fullPower));
        var neutral = new RtsEor { Direction = Direction.Neutral, IsPassCycle = true };
        Assert.Equal(Colors.Blue, Color(neutral));
        // A neutral direction gets the neutral colour but no icon at all.
        Assert.Equal(string.Empty, Icon(neutral));

        // Any object that is not a cycle result falls back to the fail colour.
        Assert.Equal(Colors.Red, Color("not a result"));
    }

    [Fact]
    public void StrategyValueCarriesTheUnitOfItsStrategy()
    {
        var converter = new StrategyValueWithUnitConverter();
        // The bound values arrive in the order value, unit, strategy.
        object Convert(Strategy strategy, Type target) =>
            converter.Convert([10f, TorqueUnit.Ft_lbs, strategy], target, null, CultureInfo.InvariantCulture);

        // Only the torque strategy converts to the chosen unit, turning 10 into 7.38 ft-lbs. Angle
        // and delay keep 10 and show their own unit.
        Assert.Equal($"{7.38} {AppResource.Common_TorqueUnit_Ft_lbs}", Convert(Strategy.Torque, typeof(string)));
        Assert.Equal($"{10f} °", Convert(Strategy.Angle, typeof(string)));
        Assert.Equal($"{10f} {AppResource.Unit_Milli_Second}", Convert(Strategy.Delay, typeof(string)));
        // A target type other than string yields UnsetValue.
        Assert.Same(BindableProperty.UnsetValue, Convert(Strategy.Torque, typeof(double)));
        Assert.Equal(AppResource.Common_Strategy_Delay,
            new StrategyToDisplayTextConverter().Convert(Strategy.Delay, typeof(string), null, CultureInfo.InvariantCulture));
    }

    [Fact]
    public void SpeedPercentBecomesRpmOnceTheToolIsKnown()
    {
        var converter = new SpeedPercentToRpmConverter();
        object Convert(object value) => converter.Convert(value, typeof(string), null, CultureInfo.InvariantCulture);

        // Until the motor speed, calibration and pole count are known, the converter returns the
        // number 0 rather than text.
        Assert.Equal(0, Convert("50"));

        // 6000 × 1.0 × 4 poles / 120 = 200 rpm at full speed.
        _toolState.SetToolStatus(new CurrentStatus(ReadOnlyCollection<byte>.Empty) { MotorMaxSpeed = 6000 });
        _toolState.SetFactoryCalibration(new FactoryCalibration { AscValue = 1f });
        _toolState.SetNumberofPoles(4);

        // 50 percent of the 200 rpm maximum gives 100.
        Assert.Equal($"100 {AppResource.Unit_RPM}", Convert("50"));
        // Text that is not a number also gives 0.
        Assert.Equal(0, Convert("fast"));
    }

    [Fact]
    public void TorqueDisplayIsConvertedToTheChosenUnit()
    {
        var converter = new TorqueDisplayValueConverter();

        // The same 10 shown in in-lbs is 88.51, returned as a number rather than text.
        Assert.Equal(88.51, converter.Convert([10f, TorqueUnit.In_lbs], typeof(string), null, CultureInfo.InvariantCulture));
        // A missing value yields UnsetValue rather than a number.
        Assert.Same(BindableProperty.UnsetValue, converter.Convert([null!, TorqueUnit.Nm], typeof(string), null, CultureInfo.InvariantCulture));
    }

    private sealed class TestPlatformApplication(IServiceProvider services) : IPlatformApplication
    {
        public IServiceProvider Services { get; } = services;
        /// <summary>
        /// Application is left null; the set-up supplies only the service provider.
        /// </summary>
        public IApplication Application => null!;
    }
}
