/*
 * Talks to a device over TCP port 1001 at the configured address by sending fixed four-byte
 * commands and reading fixed-length ASCII replies. Each public operation first runs
 * TestConnection, which expects the two-character reply MJ. The command operations then send
 * without reading, while Read takes a 16-byte reply and parses it into a decimal value and a unit
 * string. Every call opens its own connection, and failures are recorded in a Result instead of
 * being thrown.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Logistyka.Web;
using Logistyka.Web.Models;
using Worm;

namespace Logistyka.Web.Extensions
{
    public class AxisTcpClient
    {

        //read
        private static readonly byte[] __readMess = new byte[] { 0x53, 0x49, 0x0D, 0x0A };
        //test connection
        private static readonly byte[] __testConnMess = new byte[] { 0x53, 0x4A, 0x0D, 0x0A };
        //on/off
        private static readonly byte[] __onOffMess = new byte[] { 0x53, 0x53, 0x0D, 0x0A };
        // tara
        private static readonly byte[] __tareMess = new byte[] { 0x53, 0x54, 0x0D, 0x0A };
        // zero cleaning
        private static readonly byte[] __clearMess = new byte[] { 0x53, 0x5A, 0x0D, 0x0A };


        public static Result TestConnection()
        {
            var result = new Result();
            // Reads two bytes; a connection error stops here with the error already in result, and
            // Trim drops surrounding whitespace before the comparison.
            var response = GetResponse(__testConnMess, 2, result);
            if (result.Fail)
            {
                return result;
            }

            if (response.Trim() != "MJ")
            {
                return result.AddError("Bład połączenia z wagą " + response);
            }
            return result.AddInfo("Waga dostępna");

        }

        public static Result OnOff()
        {
            var result = TestConnection();
            if (result.Fail)
            {
                return result;
            }
            // A fresh Result is returned, so the connection test's info message is dropped and
            // only errors from sending the command remain.
            var response = new Result();
            GetResponse(__onOffMess, 0, response);
            return response;
        }

        public static Result Tare()
        {
            var result = TestConnection();
            if (result.Fail)
            {
                return result;
            }
            var response = new Result();
            GetResponse(__tareMess, 0, response);
            return response;
        }

        public static Result Clear()
        {
            var result = TestConnection();
            if (result.Fail)
            {
                return result;
            }
            var response = new Result();
            GetResponse(__clearMess, 0, response);
            return response;
        }



        public static Tuple<decimal, string> Read(Result result)
        {
            // Appends the connection test into the caller's result. On any failure the method
            // returns (0, ""), so callers must check result rather than the value, since zero is
            // also a valid reading.
            result.Append(TestConnection());
            if (result.Succeed)
            {
                var response = GetResponse(__readMess, 16, result);
                if (result.Succeed)
                {
                    try
                    {
                        return GetRead(response);
                    }
                    catch (Exception e)
                    {
                        result.AddError("Nieprawidłowy odczyt wagi: " + response);
                        result.AddError(e);
                    }
                }

            }
            return new Tuple<decimal, string>(0,"");
        }

        /// <summary>
        /// Sends message, and with requestSize 0 returns at once without reading. Otherwise it
        /// receives until requestSize bytes have arrived or the peer closes (Receive returns 0),
        /// decoding each chunk as ASCII. Any exception, including a refused connection, becomes an
        /// error in result, and the text gathered so far is returned.
        /// </summary>
        private static string GetResponse(byte[] message, int requestSize, Result result, string address = null)
        {
            var retString = string.Empty;
            try
            {
                // Resolved before connecting so the error message shows the address actually used.
                address = address ?? DeviceConfig.Current.LibraAddress;
                using (var tcpClient = new TcpClient(address, 1001))
                {
                    tcpClient.Client.Send(message, message.Length, SocketFlags.None);
                    if (requestSize == 0)
                    {
                        return string.Empty;
                    }
                    var buffer = new byte[requestSize];
                    var count = 0;
                    var received = 0;

                    do
                    {
                        count = tcpClient.Client.Receive(buffer, buffer.Length, SocketFlags.None);
                        received = received + count;
                        retString += Encoding.ASCII.GetString(buffer, 0, count);
                    }
                    while (count > 0 && received < buffer.Length);
                    tcpClient.Close();
                    return retString;
                }
            }
            catch (Exception e)
            {
                result.AddError("Wystąpił problem z połączeniem z wagą po adresie:" + address + ". Szczegóły błędu: ");
                result.AddError(e);

            }
            return retString;
        }

        internal static Tuple<decimal, string> GetRead(string response)
        {

            // For "-1,25 kg" the spaceless form is "-1,25kg", the number part is "-1,25" and the
            // unit is "kg"; after the comma swap this parses to -1.25.
            var withoutSpace = response.Trim().Replace(" ", string.Empty);

            var numb = new string(withoutSpace.Where(c => char.IsDigit(c) || c.Equals('-') || c.Equals('.') || c.Equals(',')).ToArray());
            // Except yields distinct characters, so the unit keeps each non-number character once,
            // in first-seen order.
            var unit = new string(withoutSpace.Except(numb).ToArray());
            // Commas become dots because parsing uses the invariant culture; an empty or malformed
            // number makes Convert.ToDecimal throw, which Read catches.
            numb = numb.Replace(',', '.');

            return new Tuple<decimal, string>(Convert.ToDecimal(numb, NumberFormatInfo.InvariantInfo), unit);
        }
    }
}
