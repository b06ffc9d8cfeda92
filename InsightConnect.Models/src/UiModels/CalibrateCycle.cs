/*
 * One calibration cycle: only Cycle raises change notifications; ToolValue and MeasuredValue are
 * plain properties that update silently.
 */
namespace InsightConnect.Models.UiModels
{
    public class CalibrateCycle : NotifyProperty
    {
        private int _cycle;

        public int Cycle 
        {
            get => _cycle;
            set => SetProperty(ref _cycle, value);
        }
        public float ToolValue { get; set; }
        public float MeasuredValue { get; set; }
    }
}
