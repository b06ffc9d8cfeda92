/*
 * Adds a notifying string Value to an option; equality still ignores it.
 */
namespace InsightConnect.Models.UiModels
{
    public class TitleValue : TitleId
    {
        private string _value;

        public string Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }
    }
}
