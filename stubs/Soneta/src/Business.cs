// Stand-in for the enova ERP host libraries (Soneta.Business): rows, tables, sessions and
// transactions. A session keeps the rows it reads, creates or changes; Session.Save() writes them
// into the ERP's tables of the company database (the Worm default provider's database).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Soneta.Business
{
    public interface IRow
    {
        int ID { get; }
        Session Session { get; }
        FeatureCollection Features { get; }
        void Delete();
    }

    /// <summary>A row of an ERP table held by a session.</summary>
    public abstract class Row : IRow
    {
        private FeatureCollection _features;
        internal Dictionary<string, object> Loaded;

        public int ID { get; internal set; }
        public Session Session { get; internal set; }
        internal bool IsAdded;
        internal bool IsDeleted;

        public FeatureCollection Features => _features ?? (_features = new FeatureCollection(this));

        /// <summary>Name of the ERP table the row is stored in.</summary>
        protected internal abstract string TableName { get; }

        /// <summary>Puts the row's column values into the dictionary (called at save time).</summary>
        protected internal abstract void Write(IDictionary<string, object> values);

        /// <summary>Fills the row from the column values read from its table.</summary>
        protected internal abstract void Read(IDictionary<string, object> values);

        /// <summary>Work done just before the row is written (numbers, sums, stock).</summary>
        protected internal virtual void OnSaving()
        {
        }

        /// <summary>Work done just after the row is written (its ID is known).</summary>
        protected internal virtual void OnSaved()
        {
        }

        public virtual void Delete()
        {
            if (Session == null)
                throw new InvalidOperationException("Wiersz nie należy do sesji.");
            Session.CheckEdit();
            IsDeleted = true;
        }

        internal void Attach(Session session)
        {
            if (Session != null && Session != session)
                throw new InvalidOperationException("Wiersz należy do innej sesji.");
            Session = session;
        }

        protected static T Get<T>(IDictionary<string, object> values, string column, T defaultValue = default(T))
        {
            object v;
            if (!values.TryGetValue(column, out v) || v == null || v is DBNull)
                return defaultValue;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
                return (T)Enum.ToObject(type, Convert.ToInt32(v, CultureInfo.InvariantCulture));
            if (type == typeof(Guid))
                return (T)(object)(v is Guid ? (Guid)v : new Guid(v.ToString()));
            if (type == typeof(bool))
                return (T)(object)(Convert.ToInt32(v, CultureInfo.InvariantCulture) != 0);
            return (T)Convert.ChangeType(v, type, CultureInfo.InvariantCulture);
        }

        public override string ToString() => GetType().Name + ":" + ID;
    }

    /// <summary>Features ("cechy") of a row, saved into the Features table with the row.</summary>
    public sealed class FeatureCollection
    {
        private readonly Row _row;
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, FeatureHistory> Histories = new Dictionary<string, FeatureHistory>(StringComparer.OrdinalIgnoreCase);

        internal FeatureCollection(Row row)
        {
            _row = row;
            Definitions = new FeatureDefinitions(row);
        }

        public FeatureDefinitions Definitions { get; }

        public object this[string name]
        {
            get
            {
                object v;
                if (Values.TryGetValue(name, out v))
                    return v;
                return _row.ID > 0 && _row.Session != null ? _row.Session.Database.ReadFeature(_row.TableName, _row.ID, name) : null;
            }
            set
            {
                _row.Session?.CheckEdit();
                Values[name] = value;
            }
        }

        public FeatureHistory GetHistory(string name)
        {
            FeatureHistory h;
            if (!Histories.TryGetValue(name, out h))
                Histories[name] = h = new FeatureHistory(this, name);
            return h;
        }
    }

    /// <summary>Dated values of a feature with history; the newest one is the feature's value.</summary>
    public sealed class FeatureHistory
    {
        private readonly FeatureCollection _features;
        private readonly string _name;
        internal readonly SortedDictionary<DateTime, object> Values = new SortedDictionary<DateTime, object>();

        internal FeatureHistory(FeatureCollection features, string name)
        {
            _features = features;
            _name = name;
        }

        public object this[DateTime date]
        {
            get { return Values.Where(p => p.Key <= date).Select(p => p.Value).LastOrDefault(); }
            set
            {
                Values[date] = value;
                _features[_name] = Values.Last().Value;
            }
        }
    }

    public sealed class FeatureDefinitions
    {
        private readonly Row _row;

        internal FeatureDefinitions(Row row)
        {
            _row = row;
        }

        public FeatureDefinition this[string name, bool required]
        {
            get
            {
                var def = _row.Session?.Database.ReadFeatureDef(_row.TableName, name);
                if (def == null && required)
                    throw new ArgumentException($"Nie znaleziono definicji cechy '{name}' tabeli {_row.TableName}.");
                return def;
            }
        }
    }

    public sealed class FeatureDefinition
    {
        public string Name { get; internal set; }
        public bool History { get; internal set; }
        public Type FeatureType { get; internal set; }
        public Type HistoryFeatureType => FeatureType;
    }

    /// <summary>Table of rows of one kind in a session.</summary>
    public class Table<TRow> : IEnumerable<TRow> where TRow : Row, new()
    {
        private readonly string _tableName;
        internal readonly Session Session;

        internal Table(Session session)
        {
            Session = session;
            _tableName = new TRow().TableName;
        }

        public TRow this[int id] => Session.GetRow<TRow>(_tableName, id);

        public void AddRow(TRow row)
        {
            Session.AddRow(row);
        }

        /// <summary>Tables that refer to this one (built on first use).</summary>
        public IEnumerable<string> ForeignRelations => Session.Database.ForeignRelations(_tableName);

        internal IEnumerable<TRow> Select(string column, object value)
        {
            return Session.SelectRows<TRow>(_tableName, column, value);
        }

        public IEnumerator<TRow> GetEnumerator() => Session.SelectRows<TRow>(_tableName, null, null).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface ITransaction : IDisposable
    {
        void Commit();
    }

    public sealed class SessionEvents
    {
        private readonly Session _session;

        internal SessionEvents(Session session)
        {
            _session = session;
        }

        /// <summary>Runs the work left pending by the changes (sums of documents).</summary>
        public void Invoke()
        {
            foreach (var row in _session.Rows.ToList())
                row.OnSaving();
        }
    }

    public sealed class ServerEventCollection
    {
        private readonly HashSet<object> _items = new HashSet<object>();

        public void Add(object item) => _items.Add(item);

        public bool Remove(object item) => _items.Remove(item);
    }

    /// <summary>Session of a login: the unit of work of the ERP.</summary>
    public class Session : IDisposable
    {
        private readonly List<Row> _rows = new List<Row>();
        private readonly Dictionary<string, Row> _byKey = new Dictionary<string, Row>();
        private readonly Dictionary<Type, object> _modules = new Dictionary<Type, object>();
        private int _editLevel;
        private bool _disposed;

        internal Session(App.Login login, bool readOnly, bool config, string name)
        {
            Login = login;
            ReadOnly = readOnly;
            Config = config;
            Name = name;
            Events = new SessionEvents(this);
            ServerEvents = new ServerEventCollection();
        }

        public App.Login Login { get; }
        internal App.Database Database => Login.Database;
        public bool ReadOnly { get; }
        public bool Config { get; }
        public string Name { get; }
        public SessionEvents Events { get; }
        public ServerEventCollection ServerEvents { get; }
        internal IEnumerable<Row> Rows => _rows.Where(r => !r.IsDeleted || r.ID > 0);

        public ITransaction Logout(bool editMode)
        {
            CheckOpen();
            return new Transaction(this, editMode);
        }

        public bool GetService<T>(out T service, bool required = false)
        {
            service = default(T);
            object s = Database.GetService(typeof(T));
            if (s != null)
                service = (T)s;
            if (s == null && required)
                throw new InvalidOperationException($"Brak serwisu {typeof(T).Name}.");
            return s != null;
        }

        internal TModule GetModule<TModule>(Func<Session, TModule> create)
        {
            object m;
            if (!_modules.TryGetValue(typeof(TModule), out m))
                _modules[typeof(TModule)] = m = create(this);
            return (TModule)m;
        }

        internal void CheckOpen()
        {
            if (_disposed)
                throw new ObjectDisposedException("Session");
        }

        internal void CheckEdit()
        {
            CheckOpen();
            if (ReadOnly)
                throw new InvalidOperationException("Sesja jest tylko do odczytu.");
            if (_editLevel == 0)
                throw new InvalidOperationException("Zmiany w sesji wymagają otwartej transakcji (Session.Logout(true)).");
        }

        internal void AddRow(Row row)
        {
            CheckEdit();
            if (_rows.Contains(row))
                return;
            row.Attach(this);
            row.IsAdded = true;
            _rows.Add(row);
        }

        internal TRow GetRow<TRow>(string table, int id) where TRow : Row, new()
        {
            CheckOpen();
            Row row;
            if (_byKey.TryGetValue(table + ":" + id, out row))
                return row.IsDeleted ? null : (TRow)row;
            var values = Database.ReadRow(table, id);
            return values == null ? null : Adopt<TRow>(table, values);
        }

        internal IEnumerable<TRow> SelectRows<TRow>(string table, string column, object value) where TRow : Row, new()
        {
            var rows = Database.ReadRows(table, column, value).Select(v => Adopt<TRow>(table, v)).Where(r => !r.IsDeleted).ToList();
            // rows added in this session and not saved yet
            rows.AddRange(_rows.OfType<TRow>().Where(r => r.IsAdded && !r.IsDeleted && r.ID <= 0 && MatchAdded(r, column, value)));
            return rows;
        }

        private static bool MatchAdded(Row row, string column, object value)
        {
            if (column == null)
                return true;
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            row.Write(values);
            object v;
            return values.TryGetValue(column, out v) && Equals(Convert.ToString(v, CultureInfo.InvariantCulture), Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        private TRow Adopt<TRow>(string table, Dictionary<string, object> values) where TRow : Row, new()
        {
            int id = Convert.ToInt32(values["ID"], CultureInfo.InvariantCulture);
            Row existing;
            if (_byKey.TryGetValue(table + ":" + id, out existing))
                return (TRow)existing;
            var row = new TRow { ID = id, Session = this, Loaded = values };
            _byKey[table + ":" + id] = row;
            _rows.Add(row);
            row.Read(values);
            return row;
        }

        private readonly List<Action> _afterWrite = new List<Action>();

        /// <summary>Work run in the save's database transaction after all rows are written.</summary>
        internal void AfterWrite(Action action) => _afterWrite.Add(action);

        internal void RunAfterWrite()
        {
            var actions = _afterWrite.ToList();
            _afterWrite.Clear();
            foreach (var action in actions)
                action();
        }

        /// <summary>A row that belongs to another (address of a contractor): saved with the session.</summary>
        internal void AddOwnedRow(Row row)
        {
            if (_rows.Contains(row))
                return;
            row.Attach(this);
            row.IsAdded = true;
            _rows.Add(row);
        }

        internal CRM.Adres SelectAddress(CRM.Kontrahent kontrahent)
        {
            var values = Database.ReadRows("Adresy", "Host", kontrahent.ID)
                .FirstOrDefault(v => string.Equals(Convert.ToString(v["HostType"]), "Kontrahenci", StringComparison.OrdinalIgnoreCase)
                                     && Convert.ToInt32(v["Typ"]) == 1);
            if (values == null)
                return null;
            var adres = Adopt<CRM.Adres>("Adresy", values);
            kontrahent.Adopt(adres);
            return adres;
        }

        internal int BeginEdit()
        {
            _editLevel++;
            return _rows.Count;
        }

        internal void EndEdit(bool commit, int mark, List<Row> deletedBefore)
        {
            _editLevel--;
            if (commit)
                return;
            // roll back: rows added in the transaction are dropped, deletions undone
            for (int i = _rows.Count - 1; i >= mark; i--)
                if (_rows[i].IsAdded)
                    _rows.RemoveAt(i);
            foreach (var row in _rows)
                row.IsDeleted = deletedBefore.Contains(row);
        }

        internal List<Row> DeletedRows() => _rows.Where(r => r.IsDeleted).ToList();

        /// <summary>Writes every new, changed and deleted row into the ERP's tables.</summary>
        public void Save()
        {
            CheckOpen();
            if (ReadOnly)
                throw new InvalidOperationException("Sesja jest tylko do odczytu.");
            if (_editLevel > 0)
                throw new InvalidOperationException("Nie można zapisać sesji w czasie otwartej transakcji.");
            Events.Invoke();
            Database.Write(this, _rows);
            foreach (var row in _rows.Where(r => r.ID > 0))
                _byKey[row.TableName + ":" + row.ID] = row;
            _rows.RemoveAll(r => r.IsDeleted);
        }

        public void Dispose()
        {
            _disposed = true;
        }

        private sealed class Transaction : ITransaction
        {
            private readonly Session _session;
            private readonly int _mark;
            private readonly List<Row> _deleted;
            private bool _done;

            public Transaction(Session session, bool editMode)
            {
                _session = session;
                _deleted = session.DeletedRows();
                _mark = session.BeginEdit();
            }

            public void Commit()
            {
                if (_done)
                    throw new InvalidOperationException("Transakcja została już zakończona.");
                _done = true;
                _session.EndEdit(true, _mark, _deleted);
            }

            public void Dispose()
            {
                if (_done)
                    return;
                _done = true;
                _session.EndEdit(false, _mark, _deleted);
            }
        }
    }

    /// <summary>Context of a worker (session and its data).</summary>
    public class Context
    {
        private Session session;
        private ArrayList data;

        protected Context()
        {
        }

        public static readonly Context Empty = new Context();

        public Session Session => session;

        public Context Clone(Session newSession)
        {
            return new Context { session = newSession, data = new ArrayList(data ?? new ArrayList()) };
        }

        public void Set(object value)
        {
            (data ?? (data = new ArrayList())).Add(value);
        }

        internal List<Magazyny.Dostawy.DostawaWorker> Chosen() => (data ?? new ArrayList()).OfType<Magazyny.Dostawy.DostawaWorker>().ToList();

        public object CreateObject(object owner, Type type, object arg)
        {
            foreach (var ctor in type.GetConstructors())
            {
                var ps = ctor.GetParameters();
                if (ps.Length == 2 && ps[0].ParameterType == typeof(Context) && (arg == null || ps[1].ParameterType.IsInstanceOfType(arg)))
                    return ctor.Invoke(new[] { this, arg });
                if (ps.Length == 1 && ps[0].ParameterType == typeof(Context))
                    return ctor.Invoke(new object[] { this });
            }
            return Activator.CreateInstance(type);
        }
    }

    public static class LookupInfo
    {
        public abstract class Item
        {
            public abstract IEnumerable DataSource { get; }
        }

        /// <summary>Rows of a table matching a simple filter "Column = value [AND ...]".</summary>
        public class TableItem : Item
        {
            private readonly IEnumerable _table;
            private readonly string _condition;

            public TableItem(IEnumerable table, string condition)
            {
                _table = table;
                _condition = condition;
            }

            public override IEnumerable DataSource
            {
                get
                {
                    var rows = _table.Cast<Row>();
                    if (string.IsNullOrWhiteSpace(_condition))
                        return rows.ToList();
                    var terms = _condition.Split(new[] { " AND ", " and " }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(t => t.Split(new[] { '=' }, 2))
                        .Where(t => t.Length == 2)
                        .Select(t => new { Column = t[0].Trim(), Value = t[1].Trim().Trim('\'', '"') })
                        .ToList();
                    return rows.Where(r =>
                    {
                        var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        r.Write(values);
                        return terms.All(t => values.ContainsKey(t.Column)
                                              && string.Equals(Convert.ToString(values[t.Column], CultureInfo.InvariantCulture), t.Value, StringComparison.OrdinalIgnoreCase));
                    }).ToList();
                }
            }
        }
    }

    public static class Mime
    {
        public sealed class SpecialMime
        {
            public string MimeType { get; internal set; }
            public Db.SubTypeType SubType { get; internal set; }
        }

        private static readonly Dictionary<string, SpecialMime> Known = new Dictionary<string, SpecialMime>(StringComparer.OrdinalIgnoreCase)
        {
            { ".png", new SpecialMime { MimeType = "image/png", SubType = Db.SubTypeType.Obraz } },
            { ".jpg", new SpecialMime { MimeType = "image/jpeg", SubType = Db.SubTypeType.Obraz } },
            { ".jpeg", new SpecialMime { MimeType = "image/jpeg", SubType = Db.SubTypeType.Obraz } },
            { ".txt", new SpecialMime { MimeType = "text/plain", SubType = Db.SubTypeType.Tekst } },
            { ".pdf", new SpecialMime { MimeType = "application/pdf", SubType = Db.SubTypeType.PdfDocument } },
            { ".wav", new SpecialMime { MimeType = "audio/wav", SubType = Db.SubTypeType.Dźwięk } },
            { ".mp4", new SpecialMime { MimeType = "video/mp4", SubType = Db.SubTypeType.Wideo } },
        };

        public static SpecialMime ExtensionToSpecialMime(string extension)
        {
            SpecialMime m;
            if (extension != null && !extension.StartsWith("."))
                extension = "." + extension;
            return extension != null && Known.TryGetValue(extension, out m) ? m : new SpecialMime { MimeType = "application/octet-stream", SubType = Db.SubTypeType.Inny };
        }
    }

    public sealed class QueryContextInformation
    {
        private readonly Delegate _handler;

        public QueryContextInformation(Delegate handler)
        {
            _handler = handler;
        }

        public Delegate GetHandler() => _handler;
    }

    public struct MemoText
    {
        private readonly string _text;

        public MemoText(string text)
        {
            _text = text;
        }

        public static explicit operator string(MemoText m) => m._text ?? "";

        public static explicit operator MemoText(string s) => new MemoText(s);

        public override string ToString() => _text ?? "";
    }
}
