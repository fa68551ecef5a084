using System;
using System.Web.Mvc;
using System.Web.Management;

namespace Logistyka.Web
{
	/// <summary>
	/// This class catches unhandled exceptions inside HandleErrorAttribute derived classes and report arised events
	/// </summary>
	public class GenericWebRequestErrorEvent : WebRequestErrorEvent
	{
		public GenericWebRequestErrorEvent(string message, Object eventSource, Int32 eventCode, Exception exception) : base(message, eventSource, eventCode, exception) { }
		public GenericWebRequestErrorEvent(string message, Object eventSource, Int32 eventCode, Int32 eventDetailCode, Exception exception) : base(message, eventSource, eventCode, eventDetailCode, exception) { }
	}
	/// <summary>
	/// Extends Filter class and used as a global filter
	/// </summary>
	public class HandleErrorHealthMonitoringAttribute : HandleErrorAttribute
	{
		/// <summary>
		/// The base handler runs first, so the error view is still chosen even when no event is
		/// raised.
		/// </summary>
		public override void OnException(ExceptionContext filterContext)
		{
			base.OnException(filterContext);
			// An event is raised only when custom errors are on. With detailed errors shown,
			// nothing reaches health monitoring.
			if (!filterContext.HttpContext.IsCustomErrorEnabled)
			{ return; }
			// Event codes for custom web events must start at WebEventCodes.WebExtendedBase
			// (100000), so 100001 falls in the allowed range.
			Raise(filterContext.Exception);
		}

		/// <summary>
		/// A method of its own, so that a System.Web without health monitoring (Mono's) compiles
		/// OnException and fails only where the event is raised.
		/// </summary>
		private void Raise(Exception exception)
		{
			new GenericWebRequestErrorEvent("Unhandled exception occurred.", this, 100001, exception).Raise();
		}
	}
}
