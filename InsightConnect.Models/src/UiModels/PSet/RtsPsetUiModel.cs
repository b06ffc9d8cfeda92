/*
 * Editable RTS Pset fields. Selected options and the power-mode flag go through SetProperty and
 * raise PropertyChanged. The remaining bool flags and PsetNumber are plain properties that change
 * without notification. BatchCount is the only validatable entry and is created in the
 * constructor.
 */
using System.ComponentModel.DataAnnotations;

namespace InsightConnect.Models.UiModels.PSet
{
    public class RtsPsetUiModel : NotifyProperty
    {
        private TitleId _flushLevel;
        private TitleValue<byte> _torqueLevel;
        private TitleValue<ushort> _rehitPrevention;
        private bool _powerMode;
        private TitleValue<double> _snugDetectionDelayTime;
        private TitleValue<byte> _nextPset;

        public RtsPsetUiModel()
        {
            BatchCount = new ValidatableObject<string>();
        }

        public byte PsetNumber { get; set; }
        public TitleId FlushLevel
        {
            get => _flushLevel;
            set => SetProperty(ref _flushLevel, value);
        }
        /// <summary>
        /// TitleValue&lt;T&gt; equality ignores Value and compares Id, Title and Icon, so a
        /// replacement that differs only in its byte Value is not stored.
        /// </summary>
        public TitleValue<byte> TorqueLevel
        {
            get => _torqueLevel;
            set => SetProperty(ref _torqueLevel, value);
        }
        public TitleValue<ushort> RehitPrevention
        {
            get => _rehitPrevention;
            set => SetProperty(ref _rehitPrevention, value);
        }
        public bool PowerMode
        {
            get => _powerMode;
            set => SetProperty(ref _powerMode, value);
        }
        public TitleValue<double> SnugDetectionDelayTime
        {
            get => _snugDetectionDelayTime;
            set => SetProperty(ref _snugDetectionDelayTime, value);
        }
        public TitleValue<byte> NextPset
        {
            get => _nextPset;
            set => SetProperty(ref _nextPset, value);
        }
        /// <summary>
        /// From here the flags are auto-properties: a view bound to them is not told when code
        /// changes them.
        /// </summary>
        public bool RehitDetection { get; set; }

        public bool CounterClockwise { get; set; }

        public bool ReverseDisabled { get; set; }

        public bool CrossThreadReduction { get; set; }

        public bool OneSpeed { get; set; }

        public bool SoftStart { get; set; }

        public bool IsBatchDecrement { get; set; }

        public ValidatableObject<string> BatchCount { get; set; }
    }
}
