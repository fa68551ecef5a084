/*
 * Wraps one automation instance created from a COM ProgID. Initialize creates the COM object and
 * records the id of the matching process. LogOn opens a firm and takes the application object,
 * from which CFactory is lazily built, so calls must follow the order Initialize, LogOn, then
 * CFactory, InvokeAction or OpenDocument. The _isLock flag marks the instance busy: InvokeAction
 * and Ping set it and clear it, and both also lock on CFactory. LogOn, Ping and InvokeAction
 * refresh _lastRespondingTime, which the pool reads to detect blocked instances. Cleanup drops the
 * COM references and kills the recorded process.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Worm;

namespace Forte.Api
{
    public sealed class ForteApp
    {
        private const string AppIniName = "HMF.AppIni";
        private const string AppProcessName = "AMHMSQL";

        private DateTime _startTime;
        private bool _isLock;
        private dynamic _appInitializer;

        internal dynamic _application;
        private CFactory _cFactory;

        public bool IsLogged;
        internal int? ProcessId;

        internal DateTime _lastRespondingTime;

        public ForteApp(int ordinalNo = 1)
        {
            OrdinalNo = ordinalNo;
        }

        /// <summary>
        /// Built on first access from the application's "HFactory" property, so this needs a prior
        /// LogOn. Cleanup nulls the cached factory so that a new one is built after re-logon.
        /// </summary>
        public CFactory CFactory => _cFactory ??= new CFactory(_application.PropertyAp("HFactory"));

        public int OrdinalNo { get; }

        /// <summary>
        /// Before any successful logon _lastRespondingTime holds DateTime.MinValue, so this value
        /// is huge and the pool treats the instance as a candidate.
        /// </summary>
        public double LastRespondMinutes =>
            (DateTime.Now - _lastRespondingTime).TotalMinutes;

        public bool IsLock => _isLock;

        public Result Initialize()
        {
            Factory.SetProgress(p => p.Info = $"Tworzenie instancji programu Handel nr:{OrdinalNo}");

            var result = new Result();

            var comType = Type.GetTypeFromProgID(AppIniName);
            if (comType is not null)
            {
                // The time is taken before the COM object is created so that GetProcessId can pick
                // the process this creation started.
                _startTime = DateTime.Now;

                _appInitializer = Activator.CreateInstance(comType);
                ProcessId = GetProcessId();

                _appInitializer.Visible = false;
            }
            else
            {
                result.AddError($"Nie udało się pobrać typu {AppIniName}");
            }

            return result;
        }

        /// <summary>
        /// Takes the earliest AMHMSQL process started after _startTime, and returns 0 if there is
        /// none. With processes started 1 s and 3 s after _startTime, the 1 s one is chosen.
        /// </summary>
        private int GetProcessId() =>
            Process.GetProcessesByName(AppProcessName)
                .OrderBy(p => p.StartTime)
                .FirstOrDefault(p => p.StartTime > _startTime)?.Id ?? 0;

        public Result LogOn(string server, string database, string user, string password)
        {
            var result = new Result();

            Factory.SetProgress(p => p.Info = $"Logowanie się do firmy '{database}'");

            // For server S and database D the connection text is "SERVER=S;DATABASE=D;".
            _appInitializer.OpenFirm(false, $"SERVER={server};" + $"DATABASE={database};", user, password);
            _application = _appInitializer.GetApplication;

            if (_application == null!)
            {
                result.AddError($"Otwarcie firmy '{database}' nie powiodło się.");
            }
            else
            {
                var logOnSuccess = $"Firma '{database}' została pomyślnie otwarta.";
                result.AddInfo(logOnSuccess);

                Factory.SetProgress(p => p.Info = logOnSuccess);

                IsLogged = true;
                _lastRespondingTime = DateTime.Now;
            }

            return result;
        }

        public void Cleanup()
        {
            Factory.SetProgress(p => p.Info = $"Zamykanie Handlu nr: {OrdinalNo}");

            _application = null;
            _appInitializer = null;
            _cFactory = null;
            _isLock = false;

            TryKill();
        }

        private void TryKill()
        {
            // GetProcessById throws ArgumentException when no process has the id, so a process
            // that has already exited is ignored.
            if (ProcessId is not null)
                try
                {
                    var process = Process.GetProcessById(ProcessId.Value);
                    process.Kill();
                    process.WaitForExit();
                }
                catch (ArgumentException)
                {
                }
        }

        public Result LogOn(Credential credential) =>
            LogOn(credential.Server, credential.Database, credential.HmUser, credential.HmPassword);

        /// <summary>
        /// True only while the instance is locked and no response has been recorded for more than 5
        /// minutes.
        /// </summary>
        public bool IsNotResponding() => IsLock && LastRespondMinutes > 5d;

        /// <summary>
        /// Synchronized so that two callers cannot both see the flag as unlocked and both take it.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Lock()
        {
            if (IsLock) return false;

            _isLock = true;
            return true;
        }

        /// <summary>
        /// Runs CFactory.Ping on a worker thread and waits up to timeout ms. It returns true only
        /// if the ping finished in time without throwing. The lock flag is cleared at the end even
        /// when the caller took it.
        /// </summary>
        public bool Ping(int timeout)
        {
            var result = false;
            _isLock = true;

            try
            {
                // Locking on CFactory makes the ping wait behind an InvokeAction already running
                // on this instance.
                lock (CFactory)
                {
                    var pinged = false;
                    var thread = new Thread(f =>
                    {
                        try
                        {
                            ((CFactory)f).Ping();
                            _lastRespondingTime = DateTime.Now;
                            pinged = true;
                        }
                        catch (ThreadAbortException)
                        {
                            Thread.ResetAbort();
                        }
                        catch (Exception)
                        {
                        }
                    });

                    thread.Start(CFactory);

                    result = thread.Join(timeout);
                    // On timeout the worker is aborted and false is returned. Otherwise the result
                    // is whether the ping completed without an exception.
                    if (!result) thread.Abort();
                    else result = pinged;
                }
            }
            finally
            {
                _isLock = false;
            }

            return result;
        }

        /// <summary>
        /// Runs the delegate under the CFactory lock. The response time is updated only when the
        /// delegate returns without throwing. Exceptions become errors in the Result, and the lock
        /// flag is always cleared.
        /// </summary>
        public Result InvokeAction(ActionDelegate action)
        {
            var result = new Result();

            try
            {
                _isLock = true;

                lock (CFactory)
                {
                    result += action(CFactory);
                }

                _lastRespondingTime = DateTime.Now;
            }
            catch (Exception e)
            {
                result.AddError(e);
            }
            finally
            {
                _isLock = false;
            }

            return result;
        }

        public void Unlock()
        {
            if (IsLock)
                _isLock = false;
        }

        /// <summary>
        /// Uses _application, so LogOn must have succeeded first.
        /// </summary>
        public SbcDocumnent OpenDocument(string path) => new SbcDocumnent(_application.Documents.OpenDocument(path));
    }

    public class SbcDocumnent
    {
        private readonly dynamic _document;

        public SbcDocumnent(dynamic document)
        {
            _document = document;
        }

        /// <summary>
        /// Forwards the call to the document's CommandDoc with the command name "PostMessageInt".
        /// par2 is null when omitted.
        /// </summary>
        public void PostMessageInt(dynamic par1, dynamic par2 = null)
        {
            _document.CommandDoc("PostMessageInt", par1, par2);
        }
    }
}
