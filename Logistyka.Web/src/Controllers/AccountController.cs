/*
 * Handles sign-in and sign-out of the production web client under one of three modes read from
 * settings: a predefined account, a production user picked by id or scanned hash with an optional
 * PIN, or an employee identified by a scanned code. The GET action checks that the settings needed
 * by the mode are present and skips the form when the session is already authenticated. The POST
 * action checks the licence, resolves and signs in the user, opens the user's connection and then
 * redirects to a device configuration choice or to the start view configured for the device. Every
 * failure is recorded as a model error under the key "error", and the form is shown again whenever
 * the model state is invalid.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using System.Web.Routing;
using Hydra.Enova;
using Logistyka.Web.Extensions;
using Logistyka.Web.Models;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;

namespace Logistyka.Web.Controllers {
  public class AccountController : Controller {
    #region LogOn
    /// <summary>
    /// Numerator that Decode divides by the hex prefix of a scanned hash.
    /// </summary>
    private const long Key = 9123172936342771L;

    /// <summary>
    /// Count of trailing hex characters of a scanned hash that Decode subtracts from Key.
    /// </summary>
    private const int RestLength = 5;

    public ActionResult LogOn() {
      switch (Settings.Instance.AuthenticationMode) {
      case AuthenticationMode.Predefined:
        var hr = new Result();
        // In predefined mode no form is needed: a successful lookup signs in straight away through
        // the POST action.
        var manUser = Settings.ManufactureUser(hr); // gdy nie ma takiego użytkownika, hr zawiera komunikat
        if (hr.Succeed) {
          return LogOn(manUser.Id);
        }
        AddError(hr.ToString());
        break;
      case AuthenticationMode.User:
        if (String.IsNullOrEmpty(Settings.Instance.UserPrefix)) {
          AddError("Niewypełniony prefix kodu użytkownika Produkcji (Settings.ini => UserPrefix)");
        }

        break;
      case AuthenticationMode.Employee:
        if (Settings.Instance.EmployeeAuthenticationMode.HasFlag(EmployeeAuthentication.IdWithPrefix)
            && String.IsNullOrEmpty(Settings.Instance.EmployeePrefix)) {
          AddError("Niewypełniony prefix kodu pracownika Produkcji (Settings.ini => EmployeePrefix)");
        }

        break;
      }

      if (!ModelState.IsValid) {
        return View();
      }

      // A session counts as signed in only when each enabled kind of authentication (user and
      // employee) is satisfied, so an employee login without an employee id still shows the form.
      if ((!Settings.UseUserAuthentication || User.BusUser() != null) && (!Settings.UseEmployeeAuthentication || User.BusEmployeeId() != 0)) {
        return RedirectToAction("Index", "Home");
      }
      return View();
    }

    // Do nieautoryzowanego użytkownika
    [HttpPost]
    public ActionResult LogOn(int? userId, string userHash = "", int? userPin = null, bool toCrashReport = false, string scanedCode = null) {
      // The licence is checked before any login, so an invalid licence blocks every mode.
      var cr = CheckLicence();
      if (cr.Fail) {
        AddError(cr.ToString());
        return View();
      }

      // A hash of RestLength characters or fewer is ignored and the posted userId is kept.
      if (userHash != "" && userHash.Length > RestLength) {
        userId = Decode(userHash);
      }
      Lorvirix.Manufacture.Business.User user = null;
      switch (Settings.Instance.AuthenticationMode) {
      case AuthenticationMode.Predefined:
        user = Lorvirix.Manufacture.Business.User.Get(userId);
        User.LogOn(user, null);
        break;
      case AuthenticationMode.User:
        user = LogOnUser(userId, userHash, userPin);
        break;
      case AuthenticationMode.Employee:
        // Employee mode signs in as the configured production user and takes the employee from the
        // scanned code.
        user = Settings.ManufactureUser(cr);
          if (cr.Fail) {
            AddError(cr.ToString());
          } else {
            LogOnEmployee(user, scanedCode);
          }
        break;
      }

      if (user == null || !ModelState.IsValid) {
        return View();
      }

      // The crash report path returns before the operator and connection checks, with the cookie
      // flag marking the login as temporary.
      if (toCrashReport) {
        CookieHelper.SetValue("temporaryLogged", true);
        return RedirectToAction("CrashReport", "Machine");
      }

      if (Settings.Instance.UseEnovaOperator && user.Operator == null) {
        AddError("Nieustawiony operator enova dla użytkownika Produkcji");
      }
      else {
        cr = user.SetConnection(true, true);
        if (cr.Fail) {
          AddError(cr.ToString());
        }
      }

      if (!ModelState.IsValid) {
        return View();
      }

      if (Settings.Instance.UseDeviceConfigurations
          && DeviceConfig.GetDevcieConfiguration(Settings.UserHostAddress) == null) {
        return RedirectToAction("Choose", "Configuration");
      }
      return RedirectToStart(user);
    }

    private Lorvirix.Manufacture.Business.User LogOnUser(int? userId, string userHash, int? userPin) {
      Lorvirix.Manufacture.Business.User user;
      if (Settings.USLoginWithPin && userId.HasValue && userHash == "") {
        user = Lorvirix.Manufacture.Business.User.Get(userId);
        if (user != null && String.IsNullOrEmpty(user.Pin)) {
          AddError("Użytkownik nie ma kodu PIN, zaloguj się używająć kodu kreskowego.");
        }
        else if (user != null && !userPin.HasValue) {
          ViewBag.Id = userId;
          AddError("Podaj kod pin z prefiksem " + Settings.Instance.PinPrefix);
        }
        else if (user != null && !user.IsPinMatch(userPin.ToString())) {
          AddError("Zły kod pin, spróbuj ponownie.");
          ViewBag.Id = userId;
        }
      }
      else {
        user = Lorvirix.Manufacture.Business.User.Get(userId);
      }

      if (user == null) {
        AddError($"Nie znaleziono użytkownika o Id={userId}");
      }
      else if (ModelState.IsValid) {
        User.LogOn(user, null);
      }
      return user;
    }

    private void LogOnEmployee(Lorvirix.Manufacture.Business.User user, string scanedCode) {
      using (new Session(user)) {
        var result = new Result();
        var employee = EmployeeUserExtension.GetEmployee(scanedCode, result);
        if (result.Succeed) {
          User.LogOn(user, employee);
        }
        else {
          AddError(result.ToString());
        }
      }
    }

    private ActionResult RedirectToStart(Lorvirix.Manufacture.Business.User user) {
      // A start view such as "/Machine/Index?id=5" is trimmed to "Machine/Index?id=5" and split
      // into ["Machine", "Index?id=5"]; only exactly two segments are used, anything else goes to
      // Home/Index.
      var view = DeviceConfig.Current.GetStartView(user)?.TrimStart('\\', '/').Split('\\', '/');
      if (view != null && view.Length == 2) {
        var controller = view[0];
        var action = view[1];

        // "Index?id=5" gives action "Index" and argument "id=5", which becomes the route value id
        // = "5"; several pairs are separated by '&'.
        var vw = action.Split('?');
        var containsValues = vw.Any() && vw.Length == 2;
        string argument = null;
        if (containsValues) {
          action = vw[0];
          argument = vw[1];
        }

        // Redirects only to an action that exists as a public instance member of the resolved
        // controller type, otherwise falls back to Home/Index.
        if (ActionExists(controller, action)) {
          RouteValueDictionary actParams = new RouteValueDictionary();
          if (argument != null) {
            argument.Split('&').ForEach(ap => {
              var ar = ap.Split('=');
              actParams[ar[0]] = ar[1];
            });
          }

          return RedirectToAction(action, controller, actParams);
        }
      }
      return RedirectToAction("Index", "Home");
    }

    private bool ActionExists(string controller, string action) {
      var type = Worm.TypeResolver.ResolveType(controller + "Controller");
      return type != null && type.GetMember(action, BindingFlags.Instance | BindingFlags.Public).Any();
    }
    #endregion

    #region CheckLicence
    private static Result CheckLicence() {
      var result = new Result();
      var licenceNumber = Settings.Instance.LicenceNumber;

      // When a licence number is set, the matching company's VAT number, name and shortcut are
      // stored in ManufactureModule before the licence check runs.
      if (!String.IsNullOrEmpty(licenceNumber)) {
        // znajdz licence enova
        var company = Company.Get(c => c.Shortcut == licenceNumber);
        if (company != null) {
          ManufactureModule.CompanyVatReg = company.VatRegNo;
          ManufactureModule.CompanyName = company.Name;
          ManufactureModule.ForeignId = company.Shortcut;
        }
        else {
          return result.AddError("Nie znaleziono licencji Enova o numerze seryjnym = " + licenceNumber);
        }
      }

      result = ManufactureModule.CheckLicence("Lorvirix MES", false, () => Settings.Instance.LicenceKey);

      if (result.Fail) {
        result.AddInfo("Wprowadź klucz w Settings.ini - LicenceKey");
      }
      return result;
    }
    #endregion

    #region Key+Descrypt

    /// <summary>
    /// Splits the hash into a hex prefix a and the last RestLength hex characters b, and returns
    /// (Key - b) / a truncated to int; a non-hex string makes Convert.ToInt64 throw.
    /// </summary>
    public static int Decode(string x) {
      string y = x.Substring(x.Length - RestLength, RestLength);
      x = x.Substring(0, x.Length - RestLength);
      long a = Convert.ToInt64(x, 16);
      long b = Convert.ToInt64(y, 16);
      return (int) ((Key - b) / a);
    }

    #endregion

    private void AddError(string message) {
      ModelState.AddModelError("error", message);
    }

    #region LogOut

    public ActionResult LogOut() {
      // Clears the temporary crash report flag before signing out, so the next login starts as a
      // normal one.
      CookieHelper.SetValue("temporaryLogged", false);
      User.LogOut();
      return RedirectToAction("LogOn");
    }

    #endregion
  }
}
