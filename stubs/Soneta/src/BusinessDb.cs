// Stand-in for the enova ERP host libraries (Soneta.Business.Db): operators, reminders (Tasks),
// attachments and system information of a company database.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Soneta.Business.App;

namespace Soneta.Business.Db
{
    public enum AttachmentType
    {
        Zadanie = 1,
    }

    public enum SubTypeType
    {
        Inny = 0,
        Obraz = 1,
        Tekst = 2,
        Dźwięk = 3,
        Wideo = 4,
        PdfDocument = 5,
    }

    /// <summary>Keys of the SystemInfos table (700-799: allowed extensions).</summary>
    public enum SysInfoIdentifier
    {
        DatabaseVersion = 1,
        Extension = 700,
    }

    public sealed class BusinessModule
    {
        private BusinessModule(Session session)
        {
            Session = session;
            Operators = new OperatorTable(session);
            Tasks = new Table<Task>(session);
            Attachments = new Table<Attachment>(session);
            TaskDefs = new TaskDefTable(session);
            FeatureDefs = new FeatureDefTable();
        }

        public Session Session { get; }
        public OperatorTable Operators { get; }
        public Table<Task> Tasks { get; }
        public Table<Attachment> Attachments { get; }
        public TaskDefTable TaskDefs { get; }
        public FeatureDefTable FeatureDefs { get; }

        public static BusinessModule GetInstance(Session session) => session.GetModule(s => new BusinessModule(s));

        public sealed class OperatorTable : Table<Operator>
        {
            internal OperatorTable(Session session) : base(session)
            {
                ByName = new OperatorsByName(this);
            }

            public OperatorsByName ByName { get; }
        }

        public sealed class OperatorsByName
        {
            private readonly OperatorTable _table;

            internal OperatorsByName(OperatorTable table)
            {
                _table = table;
            }

            public Operator this[string name] => _table.Select("Name", name).FirstOrDefault();
        }

        public sealed class TaskDefTable
        {
            private readonly Session _session;

            internal TaskDefTable(Session session)
            {
                _session = session;
            }

            /// <summary>Scripted task definitions of a table (none are kept by the stand-in).</summary>
            public IEnumerable<TaskDef> this[string name] => Enumerable.Empty<TaskDef>();

            public Dictionary<string, IEnumerable<TaskDef>> ByName => new Dictionary<string, IEnumerable<TaskDef>>();
        }

        public sealed class FeatureDefTable
        {
            public object GetTaskCalculator(TaskDef def) => null;
        }
    }

    public sealed class TaskDef
    {
        public string Name { get; internal set; }
        public bool Locked { get; internal set; }
    }

    /// <summary>Operator of the ERP (table Operators).</summary>
    public sealed class Operator : Row
    {
        private string _passwordHash;

        public string Name { get; set; }
        public string Trusted { get; set; }
        public Guid Guid { get; set; }
        public bool Locked { get; set; }

        /// <summary>Whether a new password is asked for at the next login.</summary>
        public bool PromptPassword { get; set; }

        public bool IsValidPassword(string password) => _passwordHash == Database.HashPassword(password);

        public void ResetPassword(string password, bool prompt)
        {
            Session?.CheckEdit();
            _passwordHash = Database.HashPassword(password);
            PromptPassword = prompt;
        }

        protected internal override string TableName => "Operators";

        internal void ReadValues(IDictionary<string, object> values) => Read(values);

        protected internal override void Read(IDictionary<string, object> values)
        {
            ID = Get<int>(values, "ID");
            Name = Get<string>(values, "Name");
            Trusted = Get<string>(values, "Trusted");
            Guid = Get<Guid>(values, "Guid");
            Locked = Get<bool>(values, "Locked");
            _passwordHash = Get<string>(values, "Password");
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            if (Guid == Guid.Empty)
                Guid = Guid.NewGuid();
            values["Name"] = Name ?? "";
            values["Trusted"] = Trusted ?? "";
            values["Guid"] = Guid;
            values["Locked"] = Locked ? 1 : 0;
            values["Password"] = _passwordHash ?? Database.HashPassword("");
        }

        public override string ToString() => Name;
    }

    /// <summary>Reminder of an operator (table Tasks).</summary>
    public sealed class Task : Row
    {
        private int _operatorId;
        private Operator _operator;

        public Task()
        {
        }

        public Task(object host)
        {
        }

        public Operator Operator
        {
            get { return _operator ?? (_operatorId == 0 ? null : BusinessModule.GetInstance(Session).Operators[_operatorId]); }
            set { _operator = value; _operatorId = value?.ID ?? 0; }
        }

        public Guid RoleGuid { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public DateTime Notification { get; set; }
        public int Progress { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        protected internal override string TableName => "Tasks";

        protected internal override void Read(IDictionary<string, object> values)
        {
            _operatorId = Get<int>(values, "Operator");
            RoleGuid = Get<Guid>(values, "RoleGuid");
            Start = Get<DateTime>(values, "Start");
            End = Get<DateTime>(values, "End");
            Notification = Get<DateTime>(values, "Notification");
            Progress = Get<int>(values, "Progress");
            Name = Get<string>(values, "Name");
            Description = Get<string>(values, "Description");
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            values["Operator"] = _operator?.ID ?? _operatorId;
            values["RoleGuid"] = RoleGuid;
            values["Start"] = Start;
            values["End"] = End;
            values["Notification"] = Notification;
            values["Progress"] = Progress;
            values["Name"] = Name ?? "";
            values["Description"] = Description ?? "";
        }
    }

    /// <summary>File attached to a row (table Attachments).</summary>
    public sealed class Attachment : Row
    {
        private Row _parent;
        private int _parentId;
        private string _parentType;
        private byte[] _data;

        public Attachment()
        {
        }

        public Attachment(Row parent, AttachmentType type)
        {
            _parent = parent ?? throw new ArgumentNullException(nameof(parent));
            Type = type;
        }

        public AttachmentType Type { get; set; }
        public string Name { get; set; }
        public Icon Icon { get; set; }
        public string MimeType { get; set; }
        public SubTypeType SubType { get; set; }
        public string Extension => Path.GetExtension(Name ?? "");

        public void LoadFromStream(Stream stream)
        {
            Session?.CheckEdit();
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                _data = ms.ToArray();
            }
        }

        protected internal override string TableName => "Attachments";

        protected internal override void Read(IDictionary<string, object> values)
        {
            _parentId = Get<int>(values, "Parent");
            _parentType = Get<string>(values, "ParentType");
            Name = Get<string>(values, "Name");
            MimeType = Get<string>(values, "MimeType");
            object data;
            values.TryGetValue("Data", out data);
            _data = data as byte[];
        }

        protected internal override void Write(IDictionary<string, object> values)
        {
            values["Parent"] = _parent?.ID ?? _parentId;
            values["ParentType"] = _parent?.TableName ?? _parentType;
            values["Name"] = Name ?? "";
            values["Lp"] = 0;
            values["MimeType"] = MimeType ?? "";
            values["Data"] = _data;
        }
    }
}
