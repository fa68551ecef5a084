/*
 * Reads, writes and expires cookies of the current request and response, both reached through
 * HttpContext.Current, so every call needs a live HTTP request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Worm;

namespace Logistyka.Web
{
	public static class CookieHelper
	{
		private static HttpRequest Request => HttpContext.Current.Request;
		private static HttpResponse Response => HttpContext.Current.Response;

		public static void SetValue(string key, object val)
		{
			SetValue(key, (val?.ToString() ?? string.Empty));
		}

		public static void SetValue(string key, string val)
		{
			// An existing request cookie is reused so its other attributes carry over; its value
			// and a three-day UTC expiry are then set on the response.
			var cok = Request.Cookies[key] ?? new HttpCookie(key);
			cok.Value = val;
			cok.Expires = DateTime.UtcNow.AddDays(3);
			Response.Cookies.Set(cok);
		}

		public static string GetValue(string key, object defaultValue = null)
		{
			// If the request holds several cookies with this name, the last one wins; a missing
			// cookie gives the default as text, or an empty string.
			var cok = RequestCookies.LastOrDefault(c => c.Name == key);
			return cok != null ? cok.Value ?? string.Empty : (defaultValue ?? string.Empty).ToString();
		}

		public static IEnumerable<HttpCookie> RequestCookies
		{
			get
			{
				var cc = Request.Cookies;
				for (int i = 0; i < cc.Count; i++)
				{
					yield return cc.Get(i);
				}
			}
		}

		public static T GetValue<T>(string key)
		{
			return GetValue(key, default(T)).ChangeTypeOrDefault<T>();
		}

		public static IEnumerable<Match> GetMatches(string startText, string pattern)
		{
			// Only keys starting with startText are tried against the pattern, and keys that fail
			// to match are dropped. The query is lazy, so it reads the cookies only when
			// enumerated.
			return Request.Cookies.AllKeys
				.Where(k => k.StartsWith(startText))
				.Select(stockKey => new  {stockKey, regex = new Regex(pattern, RegexOptions.Singleline)})
				.Select(a => new {a, match = a.regex.Match(a.stockKey)})
				.Where(a => a.match.Success)
				.Select(a => a.match);
		}

		public static void DeleteCookie(string cookieName)
		{
			if (Request.Cookies[cookieName] == null)
			{
				return;
			}

			// An expiry in the past tells the browser to drop the cookie; nothing is sent when the
			// request didn't carry it.
			var myCookie = new HttpCookie(cookieName) {Expires = DateTime.Now.AddDays(-1d) };
			Response.SetCookie(myCookie);
		}

		public static void DeleteCookies(string cookiePrefix)
		{
			var list = Request.Cookies.AllKeys
				.Where(cok => cok.StartsWith(cookiePrefix)).ToArray();

			foreach (var cok in list)
			{
				DeleteCookie(cok);
			}
		}
	}
}
