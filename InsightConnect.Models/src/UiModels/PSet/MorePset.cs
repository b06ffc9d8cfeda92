/*
 * A Pset list entry with id, title and step number; only IsActivePset raises change notifications,
 * and the rest update silently.
 */
using InsightConnect.Models.PageParsers.QX.Pset;

namespace InsightConnect.Models.UiModels.PSet
{
    public class MorePset : NotifyProperty
    {
        private bool _isActivePset;

        public int Id { get; set; }
        public string Title { get; set; }
        public int Step { get; set; }

        public bool IsActivePset
        {
            get => _isActivePset;
            set => SetProperty(ref _isActivePset, value);
        }
    }
}
