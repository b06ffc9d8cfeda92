using System.Reflection;
using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.Models.PageParsers.QX.Factory;

namespace InsightConnect.DataServices.Parsers.QX.Factory;

/// <summary>
/// Factory page A: model, tool serial and transducer serial numbers, 20 bytes each.
/// </summary>
public class FactoryAParser : QxPageParser<FactoryA>
{
    protected override int GetWidth(PropertyInfo property) =>
        property.PropertyType == typeof(string) ? 20 : base.GetWidth(property);
}
