/*
 * Option carrying a typed Value that notifies on change but is not compared by Equals.
 */
namespace InsightConnect.Models.UiModels
{
    public class TitleValue<T> : TitleId
    {
        private T _value;

        public T Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }
    }
}
