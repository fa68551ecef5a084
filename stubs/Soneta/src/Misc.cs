// Stand-in for the enova ERP host libraries (Soneta.Start, Soneta.Tools, Soneta.Types, Soneta.Core):
// the loader, file helpers and the value types of the ERP.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Soneta.Business;
using Soneta.Business.App;

namespace Soneta.Start
{
    /// <summary>Loads the ERP libraries; add-ons are loaded only from the allow-list.</summary>
    public sealed class Loader
    {
        private Dictionary<string, Tuple<long, Func<byte[]>>> _allowed;

        public bool WithExtensions { get; set; }
        public bool WithExtra { get; set; }
        public bool WithUI { get; set; }

        public IEnumerable<string> AllowedExtensions => _allowed == null ? new string[0] : (IEnumerable<string>)_allowed.Keys;

        public void InitAllowedExtension(string path)
        {
            _allowed = new Dictionary<string, Tuple<long, Func<byte[]>>>(StringComparer.OrdinalIgnoreCase);
        }

        public void AddAllowedExtension(string name, long hash, Func<byte[]> binary)
        {
            if (_allowed == null)
                throw new InvalidOperationException("Lista dozwolonych dodatków nie została zainicjowana.");
            _allowed[name] = Tuple.Create(hash, binary);
        }

        public void Load()
        {
            // In this stub Load only marks the application as loaded and ignores the
            // WithExtensions, WithExtra and WithUI flags and the allowed add-ons, unlike the enova
            // loader, which loads the ERP assemblies and their extensions.
            BusApplication.Instance.Loaded = true;
        }
    }
}

namespace Soneta.Tools
{
    public static class Storage
    {
        /// <summary>Folder of the ERP's configuration files.</summary>
        public static string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Soneta");

        public static string GetStreamFullPath(string name) => Path.Combine(Folder, name);
    }

    public static class CoreTools
    {
        public static byte[] StringToByteArray(string hex)
        {
            if (string.IsNullOrEmpty(hex))
                return new byte[0];
            if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                hex = hex.Substring(2);
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return bytes;
        }
    }
}

namespace Soneta.Types
{
    public struct Quantity
    {
        public Quantity(double value, string symbol)
        {
            Value = value;
            Symbol = symbol ?? "";
        }

        public double Value { get; }
        public string Symbol { get; }

        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture) + " " + Symbol;
    }

    public struct DoubleCy
    {
        public DoubleCy(decimal value) : this(value, "PLN")
        {
        }

        public DoubleCy(decimal value, string symbol)
        {
            Value = value;
            Symbol = string.IsNullOrEmpty(symbol) ? "PLN" : symbol;
        }

        public DoubleCy(double value, string symbol) : this((decimal)value, symbol)
        {
        }

        public decimal Value { get; }
        public string Symbol { get; }

        public static implicit operator DoubleCy(decimal value) => new DoubleCy(value);

        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture) + " " + Symbol;
    }

    public struct Percent
    {
        public Percent(decimal value)
        {
            Value = value;
        }

        public decimal Value { get; }
    }

    public struct Time
    {
        public Time(int hours, int minutes)
        {
            TotalMinutes = hours * 60 + minutes;
        }

        public int TotalMinutes { get; }
    }
}

namespace Soneta.Core
{
    public sealed class CoreModule
    {
        private CoreModule(Session session)
        {
            Session = session;
        }

        public Session Session { get; }

        public static CoreModule GetInstance(Session session) => session.GetModule(s => new CoreModule(s));
    }
}
