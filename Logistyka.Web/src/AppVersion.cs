/*
 * Formats the database name and server of the shared provider, and the running assembly's name and
 * version with a build time worked out from that version.
 */
using System;
using System.Reflection;
using Worm;

namespace Logistyka.Web
{
	public static class AppVersion
	{
		public static string DatabaseInfo => Factory.Provider.ConnectParams.Database + "@" + Factory.Provider.ConnectParams.Server;

		public static string AssemblyInfo
		{
			get
			{
				var am = Assembly.GetExecutingAssembly().GetName();
				var build = new DateTime(2000, 1, 1);
				// Build counts days from the fixed base day and Revision counts two-second steps
				// since midnight: Build 10 with Revision 1800 gives day 10 at 01:00.
				build = build.AddDays(am.Version.Build);
				var dt = build.AddSeconds(am.Version.Revision*2);
				return string.Format("{0} {1} [{2}]", am.Name, am.Version?.ToString(), dt) + "";
			}
		}
	}
}
