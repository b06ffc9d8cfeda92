/*
 * Two calibration values, AscValue and TrValue, each raising PropertyChanged only when the new
 * float differs from the stored one.
 */
namespace InsightConnect.Models.UiModels
{
    public class FactoryCalibrationUiModel : NotifyProperty
    {
        private float _ascValue;
        private float _trValue;

        public float AscValue 
        {
            get => _ascValue;
            set => SetProperty(ref _ascValue, value);
        }

        public float TrValue 
        {
            get => _trValue;
            set => SetProperty(ref _trValue, value);
        }
    }
}
