/*
 * A selectable option with a numeric Id, display Title and Icon, compared by those three values.
 */
using System;
using System.Collections.Generic;

namespace InsightConnect.Models.UiModels
{
    public class TitleId : NotifyProperty, IEquatable<TitleId>
    {
        private int _id;

        public int Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }
        public string Title { get; set; }
        public string Icon { get; set; }

        public override bool Equals(object obj) => Equals(obj as TitleId);

        /// <summary>
        /// Tuple equality compares Id, Title and Icon pairwise; only Id raises change
        /// notifications, so changes to Title and Icon are silent.
        /// </summary>
        public bool Equals(TitleId other) => other != null && (Id, Title, Icon) == (other.Id, other.Title, other.Icon);

        public static bool operator ==(TitleId left, TitleId right) => EqualityComparer<TitleId>.Default.Equals(left, right);

        public static bool operator !=(TitleId left, TitleId right) => !(left == right);
    }
}
