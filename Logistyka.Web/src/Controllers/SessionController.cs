/*
 * Base controller that ties a business session to each request and guards pages behind log-on and
 * device configuration. CreateActionInvoker opens the session for the current user before the
 * action runs, and OnActionExecuting may then replace the result with a redirect. EndExecute drops
 * the session afterwards, even if execution throws. The helpers share one ModelState key, "error",
 * so that views show every message in one place.
 */
namespace Logistyka.Web.Controllers;

using System;
using System.Linq;
using System.Threading;
using System.Web.Mvc;
using System.Web.Routing;

using Hydra.Enova;

using Logistyka.Web.Extensions;
using Logistyka.Web.Models;

using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;

using Worm;
using Worm.Authentication;

using Controller = System.Web.Mvc.Controller;

public class SessionController : Controller
{
    /// <summary>
    /// Both checks can set Result. The configuration check runs second, so when both apply its
    /// redirect replaces the log-on one.
    /// </summary>
    protected override void OnActionExecuting(ActionExecutingContext filterContext)
    {
        base.OnActionExecuting(filterContext);

        var user = filterContext.HttpContext.User.BusUser();
        var employee = filterContext.HttpContext.User.BusEmployeeId();

        // Log-on is required when the request is unauthenticated or has no business user. It is
        // also required when employee authentication is on and the employee id is 0.
        if (!filterContext.HttpContext.User.Identity.IsAuthenticated ||
            (DbObject)user == null ||
            (Settings.UseEmployeeAuthentication && employee == 0))
        {
            filterContext.Result = new RedirectToRouteResult(
                new RouteValueDictionary
                {
                    { "controller", "Account" },
                    { "action", "LogOn" },
                    { "ReturnUrl", filterContext.HttpContext.Request.UrlReferrer }
                });
        }

        // ConfigurationController is excluded so its own pages stay reachable. The redirect goes
        // to "Choose" when any device configuration exists, otherwise to "Index" to create one.
        if (filterContext.Controller != null &&
                filterContext.Controller.GetType() != typeof(ConfigurationController) &&
                Settings.Instance.UseDeviceConfigurations &&
                 string.IsNullOrEmpty(DeviceConfig.Current.Name))
        {
            filterContext.Result = new RedirectToRouteResult(
                new RouteValueDictionary
                {
                    { "controller", "Configuration" },
                    { "action", DeviceConfig.LoadAll().Any() ? "Choose" : "Index" },
                    { "ReturnUrl", filterContext.HttpContext.Request.UrlReferrer }
                });
        }

        if (filterContext.ActionDescriptor != null)
        {
            // The thread is named only when unnamed, because in .NET Framework a thread's Name can
            // be set just once.
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = $@"MES\{filterContext.ActionDescriptor.ControllerDescriptor.ControllerName}\{filterContext.ActionDescriptor.ActionName}";
            }
        }
    }

    protected override IActionInvoker CreateActionInvoker()
    {
        // Creating the session here means it exists before the action filters and the action run.
        // Its errors are already in ModelState when the view renders.
        this.CreateSession();
        return base.CreateActionInvoker();
    }

    protected override void EndExecute(IAsyncResult asyncResult)
    {
        try
        {
            // The finally block ensures the session is dropped even when the action or its result
            // throws.
            base.EndExecute(asyncResult);
        }
        finally
        {
            Worm.Authentication.Session.Drop();
        }
    }

    /// <summary>
    /// When there is no business user, nothing is created. When Session.Create fails, its message
    /// becomes a model error. Otherwise, if no default ERP credential is loaded, the user's
    /// connection is set up again and any errors are recorded.
    /// </summary>
    private void CreateSession()
    {
        var user = this.User.BusUser();

        if ((DbObject)user == null)
        {
            return;
        }

        var result = Models.Session.Create(user);

        if (result.Fail)
        {
            this.AddError(result.ToString());
        }
        else if (EnovaLoader.DefaultCredential == null)
        {
            // After a restart of the application its users keep their log-on, not the ERP connection.
            this.AddErrors(user.SetConnection(true, true));
        }
    }

    protected internal void AddError(string errorMessage)
    {
        this.ModelState.AddModelError("error", errorMessage);
    }

    internal void AddErrors(Result result)
    {
        if (result.Errors.Any())
        {
            // All errors are joined into one message separated by ". ", for example "A. B".
            this.AddError(string.Join(". ", result.Errors));
        }
    }

    /// <summary>
    /// Virtual so that derived controllers can change the form's button labels.
    /// </summary>
    protected internal virtual ViewModel.Form<T> GetForm<T>(T model)
        where T : class
    {
        return new ViewModel.Form<T>
        {
            Model = model,
            PrevButton = "Wstecz",
            NextButton = "Dalej"
        };
    }

    /// <summary>
    /// A valid form returns the given redirect. An invalid form renders the "Register" view with
    /// the form and its errors.
    /// </summary>
    protected ActionResult ValidateAndRedirect(ViewModel.Form form, ActionResult validRedirect)
    {
        var result = form.Validate();
        if (result.Succeed)
        {
            return validRedirect;
        }

        this.AddErrors(result);
        return this.View("Register", form);
    }

    protected internal UrlHelper UrlHelper => new UrlHelper(this.ControllerContext.RequestContext);

    /// <summary>
    /// Wraps a predicate into a validator that returns an empty Result on true, or a Result with
    /// errorMessage on false.
    /// </summary>
    protected System.Func<T, Result> Validate<T>(System.Func<T, bool> isOkFunct, string errorMessage)
    {
        return (T model) =>
        {
            return isOkFunct(model) ? new Result() : new Result().AddError(errorMessage);
        };
    }

    protected JavaScriptResult MessageResult(string message, string additionalScript = null)
    {
        // Backslashes are doubled before quotes are escaped, so the backslash added for each quote
        // is not doubled again. For example, a"b\c becomes a\"b\\c inside the JavaScript string
        // literal.
        message = message.Trim().Replace("\r\n", "<br/>").Replace("\\", "\\\\").Replace("\"", "\\\"");
        var script = "showMessage(\"" + message + "\");" + additionalScript;
        return JavaScript(script);
    }
}
