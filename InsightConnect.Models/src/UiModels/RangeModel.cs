/*
 * A numeric range whose MinValue and MaxValue each notify on change; nothing here keeps the
 * minimum at or below the maximum.
 */
namespace InsightConnect.Models.UiModels
{
    public class RangeModel : NotifyProperty
    {
        private double _minValue;
        private double _maxValue;

        public double MinValue
        {
            get => _minValue;
            set => SetProperty(ref _minValue, value);
        }

        public double MaxValue
        {
            get => _maxValue;
            set => SetProperty(ref _maxValue, value);
        }
    }
}
