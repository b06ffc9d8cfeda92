/*
 * Adds a notifying on/off flag to a string-valued option; equality ignores the flag.
 */
namespace InsightConnect.Models.UiModels
{
    public class TitleValueSwitch : TitleValue
    {
        private bool _switchValue;

        public bool SwitchValue
        {
            get => _switchValue;
            set => SetProperty(ref _switchValue, value);
        }
    }
}
