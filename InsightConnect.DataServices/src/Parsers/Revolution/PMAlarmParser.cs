using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.DataServices.Parsers.Revolution;

/// <summary>
/// A preventive-maintenance alarm; the get carries the alarm code.
/// </summary>
public class PMAlarmParser() : BaseRtsParser<PMAlarm>(MessageId.GetPmAlarm, MessageId.SetPmAlarm)
{
    protected override byte[] GetSelector(PMAlarm page) => page.AlarmCode.GetBytes();
}
