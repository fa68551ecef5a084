/*
 * Buffers text lines in memory, starting with a header of database time and client address, and
 * appends them to ~/Logs/<name>.log when Flush is called.
 */
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using Worm;


namespace Logistyka.Web
{
	public class Log
	{
		private readonly string _fname;
		private StringBuilder _body;
		public const string NewLine = "\r\n";

		public StringBuilder Body => _body ?? (_body = new StringBuilder(512));

		public Log(string name)
		{
			_fname = name;
			AddHeader();
		}

		private void AddHeader()
		{
			AddLine("{0} {1}", Factory.DbNow, HttpContext.Current.Request.UserHostAddress);
		}

		public void AddLine(string format, params object[] args)
		{
			AddLine(string.Format(format, args));
		}
		
		public void AddLine(string line)
		{
			Body.Append(line + NewLine);
		}
		
		public void Flush()
		{
			// Nothing is written for an empty buffer. If writing throws, the error is swallowed
			// and the buffer is kept for a later Flush.
			if (_body == null || _body.Length == 0) return;
			var path = HostingEnvironment.MapPath(string.Format("~/Logs/{0}.log", _fname));
			if (string.IsNullOrEmpty(path)) return;
			try
			{
				_body.Append(NewLine);
				using (TextWriter tw = new StreamWriter(path, true))
				{
					tw.Write(_body.ToString());
					tw.Close();
				}
				_body = null;
			}
			catch { }
		}
	}
}
