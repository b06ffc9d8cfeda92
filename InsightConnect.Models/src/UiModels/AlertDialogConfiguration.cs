/*
 * Text and style inputs for an alert dialog: title, message, both button labels and a destructive
 * flag.
 */
namespace InsightConnect.Models.UiModels
{
    public class AlertDialogConfiguration
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string PositiveButtonText { get; set; }

        public string NegativeButton { get; set; }

        public bool IsDestructive { get; set; }
    }
}
