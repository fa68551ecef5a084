/*
 * Configures a scheduler control: data bindings for resources and appointments, view and filtering
 * switches, work hours, and lists of labels, statuses, scales, custom events, appointment actions
 * and resource filters. The lists start empty and save as child elements, as do the two mapping
 * objects; the scalar settings save as XML attributes. Constructor values match the DefaultValue
 * attributes, so unchanged settings are left out of saved XML and restored when read back.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    [System.Serializable]
    public class UiScheduler : UiControl
    {
        public List<UiAppointmentLabel> Labels = new List<UiAppointmentLabel>();

        public List<UiAppointmentStatus> Statuses = new List<UiAppointmentStatus>();

        public List<UiSchedulerScale> Scales = new List<UiSchedulerScale>();

        public List<UiSchedulerCustomEvent> CustomEvents = new List<UiSchedulerCustomEvent>();

        public List<UiSchedulerCustomAppointmentAction> CustomAppointmentActions = new List<UiSchedulerCustomAppointmentAction>();

        public List<UiResourceFilter> ResourceFilters = new List<UiResourceFilter>();

        /// <summary>
        /// The eight visible resources, the new-appointment label and the three filter and
        /// view-chooser flags are set here to match their DefaultValue attributes.
        /// </summary>
        public UiScheduler()
        {
            VisibleResources = 8;
            NewAppointmentLabel = "Nowe wydarzenie...";
            AllowAppointmentFilter = AllowResourceFilter = AllowViewChooser = true;
        }

        [XmlAttribute]
        public string ResourceBinding { get; set; }

        [XmlAttribute]
        public string AppointmentBinding { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool AllowFilterAdding { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool AllowEditAppointmentSubject { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool DisableAppointmentDeleting { get; set; }

        [XmlAttribute]
        public string ResourceOrderBy { get; set; }

        [XmlAttribute]
        public UiSchedulerViewType ViewType { get; set; }

        [XmlAttribute]
        public string Caption { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool DisableDefaultAction { get; set; }

        [XmlAttribute]
        public string DefaultObjectBinding { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        public bool AllowAppointmentFilter { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        public bool AllowResourceFilter { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        public bool AllowViewChooser { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool ShowWorkTimeOnly { get; set; }

        [XmlAttribute]
        [DefaultValue(8)]
        public int VisibleResources { get; set; }

        [XmlAttribute]
        [DefaultValue("Nowe wydarzenie...")]
        public string NewAppointmentLabel { get; set; }

        /// <summary>
        /// The work-time bounds are kept as plain strings; nothing here parses or checks them.
        /// </summary>
        [XmlAttribute]
        public string WorkTimeStart { get; set; }

        [XmlAttribute]
        public string WorkTimeEnd { get; set; }

        /// <summary>
        /// The mapping objects stay null until assigned, and XmlSerializer leaves null members out.
        /// </summary>
        public UiAppointmentMapping AppointmentMapping { get; set; }

        public UiResourceMapping ResourceMapping { get; set; }
    }
}
