/*
 * Editable common Pset settings for a form. Option lists are TitleId properties and on/off
 * switches are bool properties; all of them are stored through SetProperty, so they raise
 * PropertyChanged. Free-text numeric entries are ValidatableObject<string> instances created once
 * in the constructor. Those validatable fields are auto-properties, so their change notifications
 * come from each object's own Value, IsValid and ErrorMessage, and replacing a whole instance
 * raises nothing here.
 */
using System.ComponentModel.DataAnnotations;

namespace InsightConnect.Models.UiModels.PSet
{
    public class CommonSettingUiModel : NotifyProperty
    {
        private TitleId _tareCompensation;
        private TitleId _etsMode;
        private TitleId _torqueUnit;
        private bool _isBatchDecrement;
        private TitleId _audibleAlert;
        private bool _hasAutoJumpPset;
        private bool _isAssemblyComplete;
        private bool _isTraceEnabled;
        private bool _isCurveTransferEnabled;
        private TitleId _traceType;
        private TitleId _traceTime;
        private TitleId _tracePoints;
        private TitleId _curveSetting;

        private bool _isCPEnabled;
        /// <summary>
        /// Creates all ten validatable fields up front so none is null; each starts with a default
        /// Value and IsValid true, and this constructor adds no rules.
        /// </summary>
        public CommonSettingUiModel()
        {
            BatchCount = new ValidatableObject<string>();
            CycleDelay = new ValidatableObject<string>();
            Config = new ValidatableObject<string>();
            ReverseTargetTorque = new ValidatableObject<string>();
            ReverseForwardSpeed = new ValidatableObject<string>();
            ResetConfigTo = new ValidatableObject<string>();
            SocketSelection = new ValidatableObject<string>();
            TraceThreshold = new ValidatableObject<string>();
            CPLowLimit = new ValidatableObject<string>();
            CPHighLimit = new ValidatableObject<string>();
        }

        /// <summary>
        /// TitleId equality compares Id, Title and Icon, so assigning a different instance with the
        /// same three values keeps the old instance and raises no event.
        /// </summary>
        public TitleId TareCompensation
        {
            get => _tareCompensation;
            set => SetProperty(ref _tareCompensation, value);
        }
        public TitleId EtsMode
        {
            get => _etsMode;
            set => SetProperty(ref _etsMode, value);
        }
        public TitleId TorqueUnit
        {
            get => _torqueUnit;
            set => SetProperty(ref _torqueUnit, value);
        }
        /// <summary>
        /// Bools compare by value; setting the current value again makes SetProperty return false
        /// and nothing is raised.
        /// </summary>
        public bool IsBatchDecrement
        {
            get => _isBatchDecrement;
            set => SetProperty(ref _isBatchDecrement, value);
        }
        /// <summary>
        /// Auto-property: swapping in another ValidatableObject raises no PropertyChanged for
        /// BatchCount.
        /// </summary>
        public ValidatableObject<string> BatchCount { get; set; }
        public ValidatableObject<string> CycleDelay { get; set; }

        public TitleId AudibleAlert
        {
            get => _audibleAlert;
            set => SetProperty(ref _audibleAlert, value);
        }

        public bool HasAutoJumpPset
        {
            get => _hasAutoJumpPset;
            set => SetProperty(ref _hasAutoJumpPset, value);
        }

        public ValidatableObject<string> Config { get; set; }
        public ValidatableObject<string> ReverseTargetTorque { get; set; }
        public ValidatableObject<string> ReverseForwardSpeed { get; set; }

        public bool IsAssemblyComplete
        {
            get => _isAssemblyComplete;
            set => SetProperty(ref _isAssemblyComplete, value);
        }

        public ValidatableObject<string> ResetConfigTo { get; set; }
        public ValidatableObject<string> SocketSelection { get; set; }
        public ValidatableObject<string> TraceThreshold { get; set; }

        /// <summary>
        /// IsTraceEnabled and the trace type, time and points are independent properties; nothing
        /// here clears or checks the trace options when tracing is switched off.
        /// </summary>
        public bool IsTraceEnabled
        {
            get => _isTraceEnabled;
            set => SetProperty(ref _isTraceEnabled, value);
        }

        public bool IsCurveTransferEnabled
        {
            get => _isCurveTransferEnabled;
            set => SetProperty(ref _isCurveTransferEnabled, value);
        }

        public TitleId TraceType
        {
            get => _traceType;
            set => SetProperty(ref _traceType, value);
        }

        public TitleId TraceTime
        {
            get => _traceTime;
            set => SetProperty(ref _traceTime, value);
        }

        public TitleId TracePoints
        {
            get => _tracePoints;
            set => SetProperty(ref _tracePoints, value);
        }

        public TitleId CurveSetting
        {
            get => _curveSetting;
            set => SetProperty(ref _curveSetting, value);
        }

        /// <summary>
        /// The low and high limits are separate validatable strings; any ordering between them has
        /// to come from rules added to their Validations.
        /// </summary>
        public ValidatableObject<string> CPLowLimit { get; set; }
        public ValidatableObject<string> CPHighLimit { get; set; }
        public bool IsCPEnabled
        {
            get => _isCPEnabled;
            set => SetProperty(ref _isCPEnabled, value);
        }
    }
}
