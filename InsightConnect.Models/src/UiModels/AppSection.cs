/*
 * Describes a navigation entry by title, icon, route and root flag, and compares entries by value,
 * so equal descriptions count as the same section.
 */
using System;
using System.Collections.Generic;

namespace InsightConnect.Models.UiModels
{
    public class AppSection : IEquatable<AppSection>
    {
        public string Title { get; set; }

        public string Icon { get; set; }

        public string TargetTypeRoute { get; set; }

        public bool IsRootNavigator { get; set; }

        public override bool Equals(object obj) =>  Equals(obj as AppSection);

        public bool Equals(AppSection other) => other != null &&
                Title == other.Title &&
                Icon == other.Icon &&
                TargetTypeRoute == other.TargetTypeRoute &&
                IsRootNavigator == other.IsRootNavigator;

        public override int GetHashCode() => HashCode.Combine(Title, Icon, TargetTypeRoute, IsRootNavigator);

        /// <summary>
        /// EqualityComparer handles nulls first: two null sections are equal and a single null is
        /// unequal; otherwise all four fields must match.
        /// </summary>
        public static bool operator ==(AppSection left, AppSection right) => EqualityComparer<AppSection>.Default.Equals(left, right);

        public static bool operator !=(AppSection left, AppSection right) => !(left == right);
    }
}
