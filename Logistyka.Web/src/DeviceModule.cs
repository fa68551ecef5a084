/*
 * Worm module exposing the single DeviceComponent table adapter; MvcApplication.Connect registers
 * it at startup.
 */
using System.Collections.Generic;
using Logistyka.Web.Models;
using Worm;

namespace Logistyka.Web
{
	public class DeviceModule : WormModule
	{
		public override IEnumerable<TableAdapter> RegisteredAdapters
		{
			get {yield return DbObject<DeviceComponent>.Adapter; }
		}
	}
}
