/*
 * Describes a custom appointment action by its method, label and user control, each saved as an
 * XML element.
 */
namespace Worm.Ui.Core
{
    [System.Serializable]
    public class UiSchedulerCustomAppointmentAction
    {
        public string Method { get; set; }

        public string Label { get; set; }

        public string UserControlAssembly { get; set; }

        public string UserControl { get; set; }
    }
}
