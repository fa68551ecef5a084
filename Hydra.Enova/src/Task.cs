/*
 * Maps a row of the Zadania table to an object whose nullable id columns back lazily loaded
 * reference properties. Each reference is cached in a private field on first read, and its setter
 * resets the field and the id together. Dates are stored as a date column plus a minute count, and
 * Start, End and Closed join and split them. Save opens an EnovaContext and calls Commit, which
 * copies the fields onto a new or existing Zadanie row, including re-pointing or clearing its
 * parent. Save then persists the session, takes the row's ID as Id and reloads. Delete removes the
 * direct children and then the task in one session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.Db;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Start;
using Soneta.Types;
using Soneta.Zadania;
using Worm;
using Worm.Provider;
using Hydra.Core;

namespace Hydra.Enova
{
    /// <summary>Zadanie</summary>
    [DbTable("Zadania", Flags = TableFlags.Memo)]
    public sealed class Task : NamedEnovaObject<Task>
    {
        #region hidden database properties
        /// <summary>
        /// Cached referenced objects; a getter treats null as not loaded, so a reference whose
        /// lookup returns null is queried again on every read.
        /// </summary>
        TaskDefinition _definition; // (nieczytelne) Definicja zadania
        Project _project; // (temat) Projekt zadania
        Task _parent; // (zadania nadrzędne) Zadanie nadrzędne
        DbSet<Task> _children; // (zadania podrzędne) Zadania podrzędne

        // Which root parent the object comes from
        Task _initial;

        Contractor _contractor; // (kontrahent) Kontrahent zadania
        Operator _leader; // (prowadzący) Osoba prowadząca zadania
        Operator _supporter; // (wykonujący) Osoba wykonująca zadania
        ContactPerson _contactPerson; // Osoba kontaktowa

        TaskStatus _status; // Stan zadania
        TaskPriority _priority; // Priorytet zadania
        
        /// <summary>
        /// Filled on first read of History or Changes and reused afterwards.
        /// </summary>
        TaskHistory[] _history; // tabela Automatycznych notatek (należących)
        ChangeInfo[] _changes; // tabela Zmian w zadaniach
        #endregion

        /// <summary>Numer zadania</summary>
        [DbField("NumerPelny")]
        public override string Shortcut { get; set; }

        /// <summary>Rodzaj (nieczytelne) Definicja zadania</summary>
        [DbField("Rodzaj")]
        public TaskKind Kind { get; set; }

        /// <summary>(nieczytelne) Definicja zadania</summary>
        [DbField("Definicja")]
        public int DefinitionId { get; set; }

        /// <summary>(temat) Projekt zadania</summary>
        [DbField("Projekt", Flags = FieldFlags.Reference)]
        public int? ProjectId { get; set; }

        /// <summary>(zadania nadrzędne) Zadanie nadrzędne</summary>
        [DbField("Nadrzedne", Flags = FieldFlags.Reference)]
        public int? ParentId { get; set; }

        /// <summary>(kontrahent) Kontrahent zadania</summary>
        [DbField("Kontrahent", Flags = FieldFlags.Reference)]
        public int? ContractorId { get; set; }

        /// <summary>(prowadzący) Osoba prowadząca zadania</summary>
        [DbField("Prowadzacy", Flags = FieldFlags.Reference)]
        public int? LeaderId { get; set; }

        /// <summary>(wykonujący) Osoba wykonująca zadania</summary>
        [DbField("Wykonujacy", Flags = FieldFlags.Reference)]
        public int? SupporterId { get; set; }
        
        /// <summary>Przedstawiciel</summary>
        [DbField("Przedstawiciel", Flags = FieldFlags.Reference)]
        public int? ContactPersonId { get; set; }

        /// <summary>Data od</summary>
        [DbField("DataOd")]
        public DateTime StartDate { get; set; }

        /// <summary>Czas od</summary>
        [DbField("CzasOd")]
        public double StartTime { get; set; }

        /// <summary>Data do</summary>
        [DbField("DataDo")]
        public DateTime EndDate { get; set; }

        /// <summary>Czas do</summary>
        [DbField("CzasDo")]
        public double EndTime { get; set; }

        /// <summary>Data zamknięcia</summary>
        [DbField("DataZamkniecia")]
        public DateTime ClosedDate { get; set; }

        /// <summary>Czas zamknięcia</summary>
        [DbField("CzasZamkniecia")]
        public int ClosedTime { get; set; }

        /// <summary>Stan zadania</summary>
        [DbField("StanZadania")]
        public int StatusId { get; set; }

        /// <summary>Priorytet zadania</summary>
        [DbField("PriorytetZadania")]
        public int PriorityId { get; set; }

        /// <summary>Opis</summary>
        [DbField("Opis", MaxLength = Int32.MaxValue)]
        public string Description { get; set; }

        /// <summary>Uwagi</summary>
        [DbField("Uwagi", MaxLength = Int32.MaxValue)]
        public string Comments { get; set; }

        /// <summary>Aktywny</summary>
        [DbField("Aktywny")]
        public bool IsActive { get; set; }


        /// <summary>For Worm ORM</summary>
        public Task() { }

        /// <summary>Task start datetime</summary>
        public DateTime Start
        {
            // Adds the stored minutes to the date, e.g. a StartDate at midnight with StartTime 570
            // gives 09:30 that day.
            get { return StartDate.AddMinutes(StartTime); }
            set
            {
                // Splits the value into its date part and minutes since midnight; StartTime is a
                // double, so 09:30:30 is stored as 570.5 and seconds survive the round trip.
                StartDate = value.Date;
                StartTime = value.TimeOfDay.TotalMinutes;
            }
        }

        /// <summary>Task end datetime</summary>
        public DateTime End
        {
            // Same date plus minutes scheme as Start, using EndDate and EndTime.
            get { return EndDate.AddMinutes(EndTime); }
            set
            {
                EndDate = value.Date;
                EndTime = value.TimeOfDay.TotalMinutes;
            }
        }

        /// <summary>
        /// Task closed datetime, null if task status is inactive
        /// <para>If DateTime.MinValue is set, task End is assumed as closed time</para>
        /// </summary>
        public DateTime? Closed
        {
            // Active tasks report no close time whatever the columns hold. For inactive ones, a
            // stored value equal to DbProvider.DefaultNotNullDbDateTime counts as unset and End is
            // returned instead.
            get
            {
                if (IsActive) return null;
                var closed = ClosedDate.AddMinutes(ClosedTime);
                return (closed == DbProvider.DefaultNotNullDbDateTime ?
                        End : closed);

            }
            // Null stores the DefaultNotNullDbDateTime placeholder. ClosedTime is an int, so the
            // minutes are truncated, e.g. 14:45:59 is stored as 885 and read back as 14:45.
            // IsActive is not changed here.
            set
            {
                var closed = value == null ?
                    DbProvider.DefaultNotNullDbDateTime : value.Value;
                ClosedDate = closed.Date;
                ClosedTime = (int) closed.TimeOfDay.TotalMinutes;
            }
        }

        /// <summary>Calculated duration (not in hours)</summary>
        public TimeSpan Duration { get { return (Closed ?? Factory.DbNow) - Start; } }

        /// <summary>From definition</summary>
        public Task(TaskDefinition definition)
        {
            // Goes through the Definition setter so DefinitionId is filled from the object.
            Definition = definition;
        }

        /// <summary>Task definition</summary>
        public TaskDefinition Definition
        {
            // Loads by DefinitionId on first read and keeps the result.
            get { return _definition ?? (_definition = DbObject<TaskDefinition>.Get(DefinitionId)); }
            set
            {
                _definition = value;
                // A null definition stores ZeroId rather than a null id, because DefinitionId is
                // not nullable.
                DefinitionId = _definition != null ? _definition.Id : ZeroId;
            }
        }

        /// <summary>Task project</summary>
        public Project Project
        {
            get { return _project ?? (_project = DbObject<Project>.Get(ProjectId)); }
            set
            {
                _project = value;
                ProjectId = _project == null ? (int?) null : _project.Id;
            }
        }

        /// <summary>Parent task</summary>
        public Task Parent
        {
            get { return _parent ?? (_parent = DbObject<Task>.Get(ParentId)); }
            set
            {
                _parent = value;
                ParentId = _parent == null ? (int?) null : _parent.Id;
            }
        }

        /// <summary>Children tasks</summary>
        public DbSet<Task> Children
        {
            get
            {
                // Loads on first read the tasks whose ParentId equals this Id, which are direct
                // children only, not grandchildren. The set is kept, so children added later are
                // not seen by this instance.
                return _children
                       ?? (_children = Where(task => task.ParentId == Id).Load());
            }
        }

        /// <summary>Root (initial) parent object &raquo; <see cref="Task.Parent"/></summary>
        public Task Initial
        {
            get
            {
                // Computed once and cached, so a later change of Parent does not change the
                // result.
                if (_initial == null)
                    // Get its initial parents
                {
                    // Walks up Parent until a task has none. For C under B under A the result is
                    // A; a task without a parent returns itself.
                    _initial = this;
                    while (_initial.Parent != null)
                        _initial = _initial.Parent;
                }
                return _initial;
            }
        }

        /// <summary>Task contractor</summary>
        public Contractor Contractor
        {
            get
            {
                return _contractor ??
                       (_contractor = DbObject<Contractor>.Get(ContractorId));
            }
            set
            {
                _contractor = value;
                ContractorId = _contractor == null ? (int?) null : _contractor.Id;
            }
        }

        /// <summary>Task leader</summary>
        public Operator Leader
        {
            get { return _leader ?? (_leader = DbObject<Operator>.Get(LeaderId)); }
            set
            {
                _leader = value;
                LeaderId = _leader == null ? (int?) null : _leader.Id;
            }
        }

        /// <summary>Task executioner</summary>
        public Operator Supporter
        {
            get { return _supporter ?? (_supporter = DbObject<Operator>.Get(SupporterId)); }
            set
            {
                _supporter = value;
                SupporterId = _supporter == null ? (int?) null : _supporter.Id;
            }
        }

        /// <summary>Task contact person</summary>
        public ContactPerson ContactPerson
        {
            get { return _contactPerson ?? (_contactPerson = DbObject<ContactPerson>.Get(ContactPersonId)); }
            set
            {
                _contactPerson = value;
                ContactPersonId = _contactPerson == null ? (int?) null : _contactPerson.Id;
            }
        }

        /// <summary>Status</summary>
        public TaskStatus Status
        {
            get { return _status ?? (_status = DbObject<TaskStatus>.Get(StatusId)); }
            set
            {
                _status = value;
                // A null status stores ZeroId, which Commit treats as no status to write.
                StatusId = _status != null ? _status.Id : ZeroId;

                // Update IsActive
                IsActive = _status != null && _status.IsActive;
            }
        }

        /// <summary>Priority</summary>
        public TaskPriority Priority
        {
            get { return _priority ?? (_priority = DbObject<TaskPriority>.Get(PriorityId)); }
            set
            {
                _priority = value;
                PriorityId = _priority != null ? _priority.Id : ZeroId;
            }
        }

        /// <summary>All task history entries</summary>
        public TaskHistory[] History
        {
            // Runs the selector once and keeps the entries as an array.
            get { return _history ?? (_history = HistorySelector.AsEnumerable().ToArray()); }
        }

        /// <summary>Task history entries selector</summary>
        public IDbObjectCommand<TaskHistory> HistorySelector { get { return TaskHistory.Select(this); } }

        /// <summary>All task changes</summary>
        public ChangeInfo[] Changes
        {
            // Fetched once through ChangeInfo.GetChanges and cached.
            get { return _changes ?? (_changes = ChangeInfo.GetChanges(this).ToArray()); }
        }

        #region Public Methods
        /// <summary>Returns Shortcut</summary>
        public override string ToString()
        {
            return Shortcut;
        }
        #endregion
    
        #region CRUD Methods
        /// <summary>Creates or updates task</summary>
        public override Result Save()
        {
            // Chains to Save(features), which supplies EnovaLoader.DefaultCredential.
            return Save(null);
        }

        /// <summary>
        /// Creates or updates task
        /// <para><paramref name="features"/> are key pairs of names and values
        /// <para>You can also add a "lock" key to force ensuring lock task changes</para>
        /// </summary>
        public Result Save(Dictionary<string, object> features)
        {
            // Uses the default credential; the overload below does the work.
            return Save(EnovaLoader.DefaultCredential, features);
        }
        
        /// <summary>
        /// Creates or updates task
        /// <para><paramref name="features"/> are key pairs of names and values
        /// <para>You can also add a "lock" key to force ensuring lock task changes</para>
        /// </summary>
        public Result Save(SessionCredential credential, Dictionary<string, object> features = null)
        {
            // Any exception from opening the context, Commit or saving is caught and added to the
            // Result, so callers must inspect it instead of expecting a throw.
            var result = new Result();
            try
            {
                using (var enova = new EnovaContext(credential))
                {
                    // Commit only fills the row inside the session; nothing reaches the database
                    // until enova.Save.
                    var zadanie = (Zadanie) Commit(enova, features);
                    enova.Save();

                    // Update task Id if new
                    Id = zadanie.ID;

                    // Runs after Id has been taken from the saved row, so a newly created task
                    // reloads the record just written.
                    Reload(true);
                }
            }
            catch (Exception ex)
            {
                result.AddError(ex);
            }
            return result;
        }

        public Result SaveFeaturesOnly(SessionCredential credential, Dictionary<string, object> features = null)
        {
            // The row is resolved by this.Id in the given session's Zadania table, so this targets
            // a task already stored under that Id.
            return SaveFeaturesOnly(credential, enova => {
                var module = ZadaniaModule.GetInstance(enova.Session);
                return module.Zadania[this.Id];
            }, features);
        }

        /// <summary>
        /// Creates or updates a new Enova task record
        /// (but does NOT save data to database)
        /// </summary>
        public object Commit(EnovaContext enova, Dictionary<string, object> features = null)
        {
            // Prepare enova Zadania record
            var businessModule = BusinessModule.GetInstance(enova.Session);
            // All three modules come from the same session, so every row they return belongs to
            // the context being committed.
            var taskModule = ZadaniaModule.GetInstance(enova.Session);
            var crmModule = CRMModule.GetInstance(enova.Session);

            Zadanie zadanie;
            // A new row gets its definition from DefZadan by DefinitionId before it is added to
            // the table; an existing one is looked up by Id.
            if (IsNew)
            {
                zadanie = new Zadanie
                          {
                              Definicja = taskModule.DefZadan[DefinitionId]
                          };
                taskModule.Zadania.AddRow(zadanie);
            }
            else zadanie = taskModule.Zadania[Id];

            // Update record
            if (ParentId != null &&
                (zadanie.Nadrzedne == null || zadanie.Nadrzedne.ID != ParentId.GetValueOrDefault()))
                zadanie.Nadrzedne = taskModule.Zadania[ParentId.Value];
            else if (ParentId == null)
                zadanie.Nadrzedne = null; 

            // Name, description and comments are copied as they are, with no HTML escaping.
            zadanie.Nazwa = Name;
            zadanie.Opis = Description;
            zadanie.Uwagi = Comments;

            // Start and End are passed as combined date and time values built from the split
            // columns.
            zadanie.Start = Start;
            zadanie.End = End;
            // For an active task, Closed is null, so the placeholder date and a default Time are
            // written. Otherwise only hours and minutes go into CzasZamkniecia.
            zadanie.DataZamkniecia = Closed ?? DbProvider.DefaultNotNullDbDateTime;
            zadanie.CzasZamkniecia = Closed == null ?
                default(Time) :
                new Time(Closed.Value.TimeOfDay.Hours,
                         Closed.Value.TimeOfDay.Minutes);

            // Priority is always looked up by PriorityId. Status is written only when StatusId is
            // not ZeroId, so a task without a status leaves the row's existing status in place.
            zadanie.PriorytetZadania = taskModule.PriorytetyZadan[PriorityId];
            if (StatusId != ZeroId)
                zadanie.StanZadania = taskModule.StanyZadania[StatusId];

            // Each reference follows the same rule: a null id clears the row's field, otherwise
            // the id is looked up in the owning module's table.
            zadanie.Prowadzacy = LeaderId == null ?
                null : businessModule.Operators[LeaderId.Value];
            zadanie.Wykonujacy = SupporterId == null ? 
                null : businessModule.Operators[SupporterId.Value];

            zadanie.Kontrahent = ContractorId == null ?
                null : crmModule.Kontrahenci[ContractorId.Value];
            zadanie.Projekt = ProjectId == null ?
                null : taskModule.Projekty[ProjectId.Value];

            zadanie.Przedstawiciel = ContactPersonId == null ?
                null : crmModule.KontaktyOsoby[ContactPersonId.Value];
            
            // Features are applied last, to the same row, after all mapped fields.
            CommitFeatures(zadanie, features);

            // Returned as object; Save casts it back to Zadanie to read its ID.
            return zadanie;
        }
        
        /// <summary>
        /// Fixes visible problem with HTML in Enova, where equal sign
        /// with LT tag doesn't show in memo widget
        /// </summary>
        static string HtmlEnovaBugWorkaround(string text)
        {
            // Replaces every less-than sign, e.g. "a<=b" becomes "a&lt;=b".
            return text.Replace("<", "&lt;");
        }

        /// <summary>Deletes this task plus all children.</summary>
        public override Result Delete()
        {
            return Delete(EnovaLoader.DefaultCredential);
        }
        
        /// <summary>Deletes this task plus all children.</summary>
        public Result Delete(SessionCredential credential)
        {
            // Errors are collected into the Result, as in Save.
            var result = new Result();
            try
            {
                using (var enova = new EnovaContext(credential))
                {
                    var module = ZadaniaModule.GetInstance(enova.Session);
                    // Only the cached direct children are enumerated, and they are deleted before
                    // the task itself. Everything is saved once at the end, so either all the
                    // deletes are sent or none.
                    foreach (var id in Children.Select(t => t.Id))
                        module.Zadania[id].Delete();
                    module.Zadania[Id].Delete();
                    enova.Save();
                }
            }
            catch (Exception ex)
            {
                result.AddError(ex);
            }
            return result;
        }
        # endregion

        /// <summary>
        /// Looks up this task's stored row by Id in the session's Zadania table.
        /// </summary>
        IRow GetZadanieRow(EnovaContext enova)
        {
            var module = ZadaniaModule.GetInstance(enova.Session);
            return module.Zadania[Id];
        }
    }
}
