/*
 * Bluetooth tag record stored in the BluetoothTool table. It builds positional SQL text and
 * matching parameter arrays for insert and update. Only TagName, TagColor and IsInRange go through
 * SetProperty.
 */
using InsightConnect.Models.Communications;
using InsightConnect.Models.Interfaces;
using System;

namespace InsightConnect.Models.Database
{
    public class BluetoothTool : IRDevice, IBaseDbModel
    {
        private string _tagName;
        private string _tagColor;
        private bool _isInRange;

        public int Id { get; set; }

        public string TagName
        {
            get => _tagName;
            set => SetProperty(ref _tagName, value);
        }

        public DateTime LastUsed { get; set; }

        public string TagColor
        {
            get => _tagColor;
            set => SetProperty(ref _tagColor, value);
        }

        public int ToolType { get; set; }

        public bool IsInRange
        {
            get => _isInRange;
            set => SetProperty(ref _isInRange, value);
        }

        /// <summary>
        /// Insert leaves out Id and IsInRange. GetInsertParameters fills the six placeholders in
        /// the same order as the columns.
        /// </summary>
        public string GetInsertSql()
        {
            return "INSERT INTO BluetoothTool (DeviceId, Name, TagName, LastUsed, TagColor, ToolType) VALUES (?, ?, ?, ?, ?, ?)";
        }

        public object[] GetInsertParameters()
        {
            return [DeviceId, Name, TagName, LastUsed, TagColor, ToolType];
        }

        /// <summary>
        /// Update changes only TagName, LastUsed and TagColor, so DeviceId, Name and ToolType keep
        /// their inserted values. Id must be set for the WHERE clause to match a row.
        /// </summary>
        public string GetUpdateSql()
        {
            return "UPDATE BluetoothTool SET TagName = ?, LastUsed = ?, TagColor = ? WHERE Id = ?";
        }

        public object[] GetUpdateParameters()
        {
            return [TagName, LastUsed, TagColor, Id];
        }

        /// <summary>
        /// MemberwiseClone copies every field, including Id and IsInRange, and calls no
        /// SetProperty.
        /// </summary>
        public BluetoothTool DeepCopy()
        {
            return (BluetoothTool)MemberwiseClone();
        }
    }
}
