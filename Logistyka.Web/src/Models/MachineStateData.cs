/*
 * Works out a machine's crash state from its labor events. CrashEvent finds this machine's event
 * of the configured crash type that is still open or waiting for confirmation. State sorts that
 * event into Ok, Crash, Accepted or ToConfirm. The ToConfirm and RepairDesc feature definitions on
 * LaborEvent are created and saved on first access when they are absent, so reading them can write
 * to the database.
 */
#region using directives

using System;
using System.Linq;
using Lorvirix.Manufacture.Business;
using Worm;
using Worm.Features;
using Worm.Ui.Core;

#endregion

namespace Logistyka.Web.Models
{
    public class MachineStateData
    {
        public MachineStateData(Machine machine)
        {
            Machine = machine;
        }

        public Machine Machine { get; set; }

       public static Event EventDef
        {
            get
            {
                string eventShortuct = Settings.Instance.CrashReportEvent;
                return DbObject<Event>.Get(e => e.Shortcut == eventShortuct);
            }
        }

        public static FeatureDef ToConfirmFDef
        {
            get
            {
                var fdef = FeatureDef.Get(typeof (LaborEvent), "ToConfirm") ??
                           FeatureDef.Create(typeof(LaborEvent), typeof(bool), "ToConfirm");
                if (fdef.IsNew)
                {
                    fdef.Save();
                }
                return fdef;
            }
        }

        public static FeatureDef RepairDescFDef
        {
            get
            {
                var fdef = FeatureDef.Get(typeof(LaborEvent), "RepairDesc") ??
                           FeatureDef.Create(typeof (LaborEvent), typeof(string), "RepairDesc");
                if (fdef.IsNew)
                {
                    fdef.Save();
                }
                return fdef;
            }
        }

        public static FeatureDef MachineTechFDef
        {
            get
            {
                return FeatureDef.Get(typeof(Machine), Settings.Instance.MachineTechByFeatue);
            }
        }

        public static bool HasMachineTechFDef
        {
            get { return MachineTechFDef != null; }
        }

        public LaborEvent CrashEvent
        {
            get
            {
                // When no crash event is configured, this falls back to ZeroId instead of
                // dereferencing null.
                int eventId = EventDef?.Id ?? DbObject.ZeroId;
                // An event matches when EventTime is null or its ToConfirm value converts to true;
                // Convert.ToBoolean treats null as false. With no match, a new unsaved LaborEvent
                // is returned, which State reads as Ok.
                return DbObject<LaborEvent>.Where(le => le.MachineId == Machine.Id && le.EventId == eventId).Load().
                    FirstOrDefault(le => le.EventTime == null || Convert.ToBoolean(le.Features[ToConfirmFDef].Value)) ?? new LaborEvent();
            }
        }


        public MachineState State
        {
            get
            {

                var le = CrashEvent;
                if (le.IsNew)
                {
                    return MachineState.Ok;
                }
                // The seconds difference is truncated, so a created date 0.9 s after the start
                // still counts as Crash. A null CreatedDate becomes the default DateTime and
                // normally gives a large difference.
                if ((int)(le.CreatedDate.GetValueOrDefault() - le.StartDate).TotalSeconds == 0)
                {
                    return MachineState.Crash;
                }
                // Comparing against double.Epsilon amounts to requiring that the finish equal the
                // start exactly.
                if (Math.Abs((le.FinishDate - le.StartDate).TotalSeconds) < double.Epsilon)
                {
                    return MachineState.Accepted;
                }
                // A missing ToConfirm value counts as true, so it falls through to ToConfirm; only
                // an explicit false gives Ok.
                if (!(bool)(le.Features[ToConfirmFDef].Value ?? true))
                {
                    return MachineState.Ok;
                }
                return MachineState.ToConfirm;
            }
        }


    }
}
