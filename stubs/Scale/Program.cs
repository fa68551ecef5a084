// Stand-in for the weighing scale (an Axis scale on the network) that
// Logistyka.Web/src/Extensions/AxisTcpClient.cs talks to; the device can't be had here.
// It listens on TCP at 127.0.0.1:<port> (the web app always dials port 1001 at
// DeviceConfig.LibraAddress) and answers, one command per connection, as the device does:
// "SJ" (test) -> "MJ", "SI" (read) -> a 16-byte frame: sign, weight (8 chars, decimal comma),
// space, unit, stability mark, CR LF; "SS", "ST", "SZ" (on/off, tare, zero) -> no answer
// ("ST" takes the current weight as tare, "SZ" zeroes it).
// The weight on the pan is given in kg on the command line and may be changed by writing a
// new one as a line on standard input.
// Usage: mono Scale.exe <weight> [port]    (port 1001 by default)
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Scale
{
    public static class Program
    {
        private static decimal _weight;
        private static decimal _tare;

        public static void Main(string[] args)
        {
            _weight = ParseWeight(args[0]);
            var port = args.Length > 1 ? int.Parse(args[1]) : 1001;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("scale on 127.0.0.1:" + port + ", weight " + _weight + " kg");
            new Thread(ReadInput) { IsBackground = true }.Start();
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    try
                    {
                        Answer(client.GetStream());
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
        }

        private static void ReadInput()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                _weight = ParseWeight(line);
                Console.WriteLine("weight " + _weight + " kg");
            }
        }

        private static decimal ParseWeight(string text)
        {
            return decimal.Parse(text.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        private static void Answer(NetworkStream stream)
        {
            var command = new byte[4];
            var read = 0;
            int count;
            while (read < command.Length && (count = stream.Read(command, read, command.Length - read)) > 0)
                read += count;
            string answer = null;
            switch (Encoding.ASCII.GetString(command, 0, read).Trim())
            {
                case "SJ":
                    answer = "MJ";
                    break;
                case "SI":
                    var net = _weight - _tare;
                    var value = Math.Abs(net).ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ',');
                    answer = (net < 0 ? "-" : " ") + value.PadLeft(8) + " kg  \r\n";
                    break;
                case "ST":
                    _tare = _weight;
                    break;
                case "SZ":
                    _tare = _weight;
                    break;
            }
            if (answer == null)
                return;
            var bytes = Encoding.ASCII.GetBytes(answer);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
