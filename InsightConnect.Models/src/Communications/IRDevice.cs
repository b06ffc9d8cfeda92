/*
 * Base device identity with an id and name that can be set only at initialization.
 */
using System;

namespace InsightConnect.Models.Communications
{
    public class IRDevice : NotifyProperty
    {
        public Guid DeviceId { get; init; }
        public string Name { get; init; }
    }
}
