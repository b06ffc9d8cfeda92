/*
 * Builds the column definitions for cycle-log tables of two kinds of end-of-run record, Eor and
 * RtsEor. Each CellConfig holds a numeric id, a localized title, a width and a selector that turns
 * one record into display text. Both public builders first call UpdateCulture, which sets the
 * shared _currentCultureInfo field. GetLocalizedValue reads that field both when GetConfig
 * resolves a title right away and later, whenever a selector runs. Because selectors read the
 * field at call time, a later builder call with another language also changes the text produced by
 * selectors from lists built earlier.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.DataServices.Converters;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Files;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.ViewModels.Helpers;

/// <summary>
/// Holds one culture at a time, so lists built for different languages from the same instance share
/// that state.
/// </summary>
public class CycleLogHelper
{
    private readonly ILocalizationService _localizationService;
    /// <summary>
    /// The ids 1–6, 11 and 12 are used by both builders, so shared columns carry the same id in the
    /// Eor and RtsEor lists. Columns found in only one list use literal ids: 7–10 and 13–24 for
    /// Eor, 101–105 for RtsEor.
    /// </summary>
    private const int _locationId = 1;
    private const int _lifetimeCycleCountId = 2;
    private const int _cycleCountId = 3;
    private const int _psetNumberId = 4;
    private const int _dateTimeId = 5;
    private const int _cycleResultId = 6;
    private const int _currentBatchCountId = 11;
    private const int _totalBatchCountId = 12;
    /// <summary>
    /// Stays unset until the first UpdateCulture call, so GetLocalizedValue is only reached through
    /// the public builders.
    /// </summary>
    private CultureInfo _currentCultureInfo;

    public CycleLogHelper(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    public List<CellConfig<Eor>> GetQXCellConfigs(bool isEtsCapable, string? languageCode = null)
    {
        // Must run before the initializer below, because GetConfig resolves each title as the list
        // is built.
        UpdateCulture(languageCode);

        // A record counts as failed when it has any fault code. The torque and angle result
        // columns test the Under code before the Over code, so a log holding both shows Low. The
        // target column converts units only for Strategy.Torque; every other strategy, including
        // the tare variants, shows the raw target.
        var list = new List<CellConfig<Eor>> {
            GetConfig<Eor>(_locationId, "GeneralSetupPage_Location_Id", log => $"{log.ToolLocation}", 25),
            GetConfig<Eor>(_lifetimeCycleCountId, "ToolUsagePage_LifetimeCycleCount", log => $"{log.LifetimeCycleCount}", 25),
            GetConfig<Eor>(_cycleCountId, "Eor_Parameter_Cycle_Count", log => $"{log.CycleCount}", 20),
            GetConfig<Eor>(_psetNumberId, "Eor_Parameter_Pset_Number", log => $"{log.PsetId}", 25),
            GetConfig<Eor>(_dateTimeId, "ToolLogPage_DateAndTime", log => GetDateTimeString(log.DateTime), 30),
            GetConfig<Eor>(_cycleResultId, "Eor_Parameter_Cycle_Result", log => log.FaultCodes.Any() ? GetLocalizedValue("Common_Fail") : GetLocalizedValue("Common_Pass"), 20),
            GetConfig<Eor>(7, "Eor_Parameter_Peak_Torque", log => $"{GetTorqueValue(log.FinalTorque, (TorqueUnit)log.TorqueDisplayUnit)}", 20),
            GetConfig<Eor>(8, "Eor_Parameter_Torque_Result", log => log.FaultCodes.Contains(MotorFaultCode.UnderTorque) ? GetLocalizedValue("Common_Indicator_Low") : log.FaultCodes.Contains(MotorFaultCode.OverTorque) ? GetLocalizedValue("Common_Indicator_High") : GetLocalizedValue("Common_Pass"), 20),
            GetConfig<Eor>(9, "Eor_Parameter_Peak_Angle", log => $"{log.FinalAngle}", 20),
            GetConfig<Eor>(10, "Eor_Parameter_Angle_Result", log => log.FaultCodes.Contains(MotorFaultCode.UnderAngle) ? GetLocalizedValue("Common_Indicator_Low") : log.FaultCodes.Contains(MotorFaultCode.OverAngle) ? GetLocalizedValue("Common_Indicator_High") : GetLocalizedValue("Common_Pass"), 20),
            GetConfig<Eor>(_currentBatchCountId, "Eor_Parameter_Current_Batch_Count", log => $"{log.GangCount}", 20),
            GetConfig<Eor>(_totalBatchCountId, "Eor_Parameter_Total_Batch_Count", log => $"{log.TotalGang}", 20),
            GetConfig<Eor>(13, "PsetCommonPage_Torque_Units", log => GetDisplayUnit((TorqueUnit)log.TorqueDisplayUnit), 25),
            GetConfig<Eor>(14, "Eor_Parameter_Target_Value",
                log => log.Strategy == Strategy.Torque ?
                    $"{GetTorqueValue(log.Target, (TorqueUnit)log.TorqueDisplayUnit)}" :
                    $"{log.Target}", 20),
            GetConfig<Eor>(15, "PsetLandingPage_Tightening_Mode", log => GetTighteningMode(log.Strategy), 30),
            GetConfig<Eor>(16, "Eor_Parameter_Index", log => $"{log.JointType}", 15),
            GetConfig<Eor>(17, "StepPage_Torque_Hight", log => $"{GetTorqueValue(log.TorqueHighLimit, (TorqueUnit)log.TorqueDisplayUnit)}", 20),
            GetConfig<Eor>(18, "StepPage_Torque_Low", log => $"{GetTorqueValue(log.TorqueLowLimit, (TorqueUnit)log.TorqueDisplayUnit)}", 20),
            GetConfig<Eor>(19, "StepPage_Angle_Hight", log => $"{log.AngleHighLimit}", 20),
            GetConfig<Eor>(20, "StepPage_Angle_Low", log => $"{log.AngleLowLimit}", 20),
            GetConfig<Eor>(21, "Eor_Parameter_Step_Number", log => $"{log.StepId}", 25),
            GetConfig<Eor>(22, "Eor_Parameter_Motor_Status", log => log.FaultCodes.Any() ? GetLocalizedValue("MotorFault_Fault") : GetLocalizedValue("MotorFault_NoFault"), 25),
            GetConfig<Eor>(23, "Eor_Parameter_Peak_Current", log => $"{NormaliseValue.RoundOff(log.MotorCurrent, 3)}", 20)
        };

        // The ETS mode column, id 24, is appended after the others and only for capable tools, so
        // the Eor list has either 23 or 24 entries.
        if (isEtsCapable)
        {
            list.Add(GetConfig<Eor>(24, "ToolUsagePage_EtsMode", log => GetETSMode(log.ETSMode), 30));
        }

        return list;
    }

    /// <summary>
    /// Casts the log's numeric display unit to TorqueUnit, passes it with the stored value to
    /// TorqueUnitConverter, and narrows the double result to float for interpolation.
    /// </summary>
    private float GetTorqueValue(float value, TorqueUnit unit)
    {
        return (float)TorqueUnitConverter.GetConvertedValue(value, unit);
    }

    private string GetDisplayUnit(TorqueUnit unit)
    {
        // Any TorqueUnit not listed falls back to the "Common_Unkown" resource key, spelled as it
        // stands.
        return unit switch
        {
            TorqueUnit.Nm => GetLocalizedValue("Common_TorqueUnit_Nm"),
            TorqueUnit.In_lbs => GetLocalizedValue("Common_TorqueUnit_In_lbs"),
            TorqueUnit.Ft_lbs => GetLocalizedValue("Common_TorqueUnit_Ft_lbs"),
            TorqueUnit.d_Nm => GetLocalizedValue("Common_TorqueUnit_d_Nm"),
            _ => GetLocalizedValue("Common_Unkown")
        };
    }

    private string GetTighteningMode(Strategy strategy)
    {
        // Unlike the unit lookup, an unlisted strategy yields an empty cell rather than localized
        // unknown text.
        return strategy switch
        {
            Strategy.Torque => GetLocalizedValue("Common_Strategy_Torque"),
            Strategy.Angle => GetLocalizedValue("Common_Strategy_Angle"),
            Strategy.TorqueWithTare => GetLocalizedValue("Common_Strategy_Torque_With_Tare"),
            Strategy.AngleWithTare => GetLocalizedValue("Common_Strategy_Angle_With_Tare"),
            _ => string.Empty
        };
    }

    private string GetETSMode(ETSMode etsMode)
    {
        // An unlisted ETS mode also yields an empty cell.
        return etsMode switch
        {
            ETSMode.Direct => GetLocalizedValue("Common_ETSMode_Direct"),
            ETSMode.Ergonomic => GetLocalizedValue("Common_ETSMode_Ergonomic"),
            ETSMode.Performance => GetLocalizedValue("Common_ETSMode_Performance"),
            ETSMode.Productivity => GetLocalizedValue("Common_ETSMode_Productivity"),
            _ => string.Empty
        };
    }

    /// <summary>
    /// The selector for id 101 captures serialNumber, so every row in the list shows that one
    /// value, or an empty string when it is null.
    /// </summary>
    public List<CellConfig<RtsEor>> GetRtsCellConfigs(string serialNumber, string? languageCode = null)
    {
        UpdateCulture(languageCode);

        // In the cycle result, IsFullPower is checked before IsPassCycle, so a full-power row
        // shows the power-mode text whatever its pass state. Full-power rows also leave the torque
        // level, flush level and both batch counts blank.
        return new List<CellConfig<RtsEor>>
        {
            GetConfig<RtsEor>(_locationId, "GeneralSetupPage_Location_Id", log => $"{log.Location}", 25),
            GetConfig<RtsEor>(_lifetimeCycleCountId, "ToolUsagePage_LifetimeCycleCount", log => $"{log.ToolLifeCycle}", 40),
            GetConfig<RtsEor>(_cycleCountId, "Eor_Parameter_Cycle_Count", log => $"{log.CycleCounter}", 40),
            GetConfig<RtsEor>(_psetNumberId, "Eor_Parameter_Pset_Number", log => $"{log.PsetNumber}", 25),
            GetConfig<RtsEor>(_dateTimeId, "ToolLogPage_DateAndTime", log => GetDateTimeString(log.DateTime), 60),
            GetConfig<RtsEor>(_cycleResultId, "Eor_Parameter_Cycle_Result", log => log.IsFullPower ? GetLocalizedValue("RtsPsetPage_Power_Mode"): log.IsPassCycle? GetLocalizedValue("Common_Pass") : GetLocalizedValue("Common_Fail"), 50),
            GetConfig<RtsEor>(101, "ToolInfoPage_Serial_Number", log => serialNumber ?? "", 45),
            GetConfig<RtsEor>(102, "RtsPsetPage_Torque_Level", log => log.IsFullPower ? string.Empty : $"{log.TorqueLevel}", 25),
            GetConfig<RtsEor>(103, "RtsPsetPage_Flush_Level", log => log.IsFullPower ? string.Empty : $"{log.FlushLevel}", 25),
            GetConfig<RtsEor>(_currentBatchCountId, "Eor_Parameter_Current_Batch_Count", log => log.IsFullPower ? string.Empty : $"{log.CurrentBatchCount}", 30),
            GetConfig<RtsEor>(_totalBatchCountId, "Eor_Parameter_Total_Batch_Count", log => log.IsFullPower ? string.Empty : $"{log.TotalBatchCount}", 30),
            GetConfig<RtsEor>(104, "Eor_Parameter_Fault_Code", log => log.FaultCodes.Count > 0 ? GetFaultCode(log.FaultCodes.FirstOrDefault(), log.ToolStatus) : string.Empty, 60),
            GetConfig<RtsEor>(105, "Eor_Parameter_Fault_Word", log => log.FaultCodes.Count > 0 ? GetFaultWord(log.FaultCodes.FirstOrDefault()) : string.Empty, 70),
        };
    }

    /// <summary>
    /// NoFault and any unlisted code both map to the same unknown text.
    /// </summary>
    private string GetFaultWord(InsightConnect.Common.Enums.MotorFaultCode faultCode)
    {
        return faultCode switch
        {
            MotorFaultCode.EarlyTriggerRelease => GetLocalizedValue("MotorFault_EarlyTriggerRelease"),
            MotorFaultCode.RehitDetection => GetLocalizedValue("RtsPsetPage_Rehit_Detection"),
            MotorFaultCode.Core => GetLocalizedValue("MotorFault_Core"),
            MotorFaultCode.CurrentOffsetFault => GetLocalizedValue("MotorFault_CurrentOffsetFault"),
            MotorFaultCode.OverCurrent => GetLocalizedValue("MotorFault_OverCurrent"),
            MotorFaultCode.ShortInput => GetLocalizedValue("MotorFault_ShortInput"),
            MotorFaultCode.InvalidHallState => GetLocalizedValue("MotorFault_InvalidHallState"),
            MotorFaultCode.DirSet => GetLocalizedValue("MotorFault_DirSet"),
            MotorFaultCode.MotorStall => GetLocalizedValue("MotorFault_MotorStall"),
            MotorFaultCode.McuHot => GetLocalizedValue("MotorFault_McuHot"),
            MotorFaultCode.MosHot => GetLocalizedValue("MotorFault_MosHot"),
            MotorFaultCode.Adok => GetLocalizedValue("MotorFault_Adok"),
            MotorFaultCode.UnderVoltage => GetLocalizedValue("MotorFault_UnderVoltage"),
            MotorFaultCode.OverDischarge => GetLocalizedValue("MotorFault_OverDischarge"),
            MotorFaultCode.NoFault => GetLocalizedValue("Common_Unkown"),
            _ => GetLocalizedValue("Common_Unkown")
        };
    }

    /// <summary>
    /// Two codes show fixed values: EarlyTriggerRelease shows the hex form of
    /// ToolConstants.EorEarlyTriggerRelease, and RehitDetection shows a hex literal. Every other
    /// code shows the hex form of the record's raw toolStatus, so the cell reflects the status word
    /// rather than the enum value.
    /// </summary>
    private string GetFaultCode(InsightConnect.Common.Enums.MotorFaultCode motorFaultCode, ulong toolStatus)
    {
        return motorFaultCode switch
        {
            MotorFaultCode.EarlyTriggerRelease => $"{StringConverter.GetHexStringFromValue(ToolConstants.EorEarlyTriggerRelease)}",
            MotorFaultCode.RehitDetection => "0x4000000",
            _ => $"{StringConverter.GetHexStringFromValue(toolStatus)}",
        };
    }

    /// <summary>
    /// The title is localized now, with the culture current at build time. The selector is stored
    /// and runs only when a row is rendered.
    /// </summary>
    private CellConfig<T> GetConfig<T>(int id, string resourceKey, Func<T, string> valueSelector, double cellWidth)
    {
        return new CellConfig<T>
        {
            Id = id,
            Title = GetLocalizedValue(resourceKey),
            ValueSelector = valueSelector,
            CellWidth = cellWidth
        };
    }

    private string GetDateTimeString(DateTime dateTime)
    {
        // DateTime.MinValue is treated as a missing timestamp. Other values use the invariant
        // culture with a two-digit day/month/year and a 12-hour clock, so the format ignores the
        // selected language; for example, 14:05:09 renders as "02:05:09 PM".
        return dateTime == DateTime.MinValue ? GetLocalizedValue("Common_Invalid_Date_Time") : $"{dateTime.ToString("dd/MM/yy hh:mm:ss tt", CultureInfo.InvariantCulture)}";
    }

    /// <summary>
    /// Reads _currentCultureInfo at call time, so the result depends on the most recent
    /// UpdateCulture call.
    /// </summary>
    private string GetLocalizedValue(string resourceKey) => _localizationService.GetValueByCulture(resourceKey, _currentCultureInfo);

    private void UpdateCulture(string? languageCode)
    {
        // A null or empty code falls back to the service's CurrentCulture. Any other string goes
        // to the CultureInfo constructor, which throws CultureNotFoundException for a name it does
        // not recognise, before any config is built.
        _currentCultureInfo = string.IsNullOrEmpty(languageCode) ? _localizationService.CurrentCulture : new CultureInfo(languageCode);
    }
}
