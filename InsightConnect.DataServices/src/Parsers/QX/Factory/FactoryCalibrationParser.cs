using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.Models.PageParsers.QX.Factory;

namespace InsightConnect.DataServices.Parsers.QX.Factory;

/// <summary>
/// A calibration page, factory or user: both have the same layout.
/// </summary>
public class FactoryCalibrationParser : QxPageParser<FactoryCalibration>;
