/*
 * Generic counterpart: a typed-value option with an extra notifying on/off SwitchValue.
 */
namespace InsightConnect.Models.UiModels
{
    public class TitleValueSwitch<T> : TitleValue<T>
    {
        private bool _switchValue;

        public bool SwitchValue
        {
            get => _switchValue;
            set => SetProperty(ref _switchValue, value);
        }
    }
}
