/*
 * Wraps the Windows networking and message APIs: it maps and disconnects UNC shares without
 * assigning a drive letter, and turns Win32 error codes into text. Both drive calls return the raw
 * API result, zero on success, which GetSystemMessage can describe.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Worm.Ui.Core
{
    public class Win   
    {
        /// <summary>
        /// Sequential layout keeps the fields in the order of the native NETRESOURCE structure,
        /// which the marshaller relies on.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class NetResource
        {
            public ResourceScope Scope;
            public ResourceType ResourceType;
            public ResourceDisplayType DisplayType;
            public int Usage;
            public string LocalName;
            public string RemoteName;
            public string Comment;
            public string Provider;
        }

        [DllImport("mpr.dll")]
        private static extern int WNetAddConnection2(NetResource oNetworkResource, string sPassword, string sUserName, int iFlags);

        [DllImport("mpr.dll")]
        private static extern int WNetCancelConnection2(string sLocalName, uint iFlags, int iForce);
        
        public static int MapNetworkDrive(String sNetworkPath, string user, string pwd)
        {
            // Only one trailing backslash is removed, so \\server\share\ becomes \\server\share.
            if (sNetworkPath.EndsWith("\\"))
                sNetworkPath = sNetworkPath.Substring(0, sNetworkPath.Length - 1);
            NetResource oNetworkResource = new NetResource();
            oNetworkResource.ResourceType = ResourceType.Disk;
            oNetworkResource.Scope = ResourceScope.Globalnet;
            oNetworkResource.DisplayType = ResourceDisplayType.Share;
            // LocalName stays null, so the share is connected without a drive letter.
            oNetworkResource.RemoteName = sNetworkPath;

            // Call the API
            return WNetAddConnection2(oNetworkResource, pwd, user, (int)Connect.Temporary);

        }
        public static int DisconnectNetworkDrive(String sNetworkPath, bool bForceDisconnect)
        {
            // The remote path is passed as the name to cancel. Flags of 0 leave the saved profile
            // untouched, and the force flag drops the connection even when files are open.
            if (sNetworkPath.EndsWith("\\"))
                sNetworkPath = sNetworkPath.Substring(0, sNetworkPath.Length - 1);
			// Call the API
			return WNetCancelConnection2(sNetworkPath, 0, bForceDisconnect ? 1  : 0);
        }

        public enum ResourceUsage
        {
            Connectable = 0x00000001,
            Container = 0x00000002,// enumerable
            Nolocaldevice = 0x00000004,// don't map to a local drive name
            Sibling = 0x00000008,
            Attached = 0x00000010
        }

        public enum ResourceType
        {
            Any = 0,
            Disk = 1,
            Print = 2,
            Reserved = 3
        }


        public enum ResourceScope
        {
            Connected = 1,
            Globalnet = 2,
            Remembered = 3,
            Recent = 4,
            Context = 5
        }

        public enum ResourceDisplayType
        {
            Generic = 0x0,
            Domain = 0x01,
            Server = 0x02,
            Share = 0x03,
            File = 0x04,
            Group = 0x05,
            Network = 0x06,
            Root = 0x07,
            Shareadmin = 0x08,
            Directory = 0x09,
            Tree = 0x0a,
            Ndscontainer = 0x0b
        }

        public enum Connect
        {
            /// <summary>
            /// Temporary connections are not remembered for later logons.
            /// </summary>
            Temporary = 4
        }

		[DllImport("kernel32.dll")]
		private static extern int FormatMessage(int dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId, StringBuilder lpBuffer, int nSize, IntPtr arguments);

		public static string GetSystemMessage(int errorCode)
		{
			var msgbuf = new StringBuilder(512);
			// 0x1000 asks for a message from the system message table. The return value is
			// ignored, so a failed lookup yields an empty string.
			FormatMessage(
				0x1000,
				IntPtr.Zero,
				errorCode,
				0,
				msgbuf,
				msgbuf.Capacity,
				IntPtr.Zero);

			int i = msgbuf.Length;
			// Checking '\n' before '\r' strips a trailing CRLF, so "Access is denied.\r\n" becomes
			// "Access is denied.".
			if (i > 0 && msgbuf[i - 1] == '\n') i--;
			if (i > 0 && msgbuf[i - 1] == '\r') i--;
			msgbuf.Length = i;

			return msgbuf.ToString();
		}
	}
}
