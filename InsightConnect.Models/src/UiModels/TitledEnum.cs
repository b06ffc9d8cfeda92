/*
 * Pairs a display title with a value of enum type T.
 */
using System;

namespace InsightConnect.Models.UiModels
{
    public class TitledEnum<T> where T : Enum
    {
        public string Title { get; set; }

        public T EnumValue { get; set; }
    }
}
