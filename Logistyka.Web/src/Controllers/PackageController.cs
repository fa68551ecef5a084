/*
 * Runs two step-by-step wizards, one for recording labor on a package and one for reading a
 * package's quantity and weight, and lists recent records for this device's default work center.
 * Each POST rebuilds a PackageLaborData or PackageReadData from the posted fields. The submit
 * value then chooses between saving, jumping to a step, stepping back, or advancing with MoveNext.
 * A valid model on the last step is saved inside a transaction, and a fresh model keeping only the
 * date is shown. The GET helpers open a wizard at a given step, and cookies under
 * PackageData.CookiePrefix are cleared whenever a wizard starts over.
 */
namespace Logistyka.Web.Controllers;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using System.Web.Mvc;
using System.Web.Routing;

using Logistyka.Web.Extensions;
using Logistyka.Web.Models;

using Newtonsoft.Json;

using Lorvirix.Manufacture.Business;

using Worm;

using PackageLaborData = Logistyka.Web.Models.PackageLaborData;
using PackageReadData = Logistyka.Web.Models.PackageReadData;

public class PackageController : SessionController
{
    public ActionResult Labor(int? employeeId, DateTime? date)
    {
        var packageLaborData = new PackageLaborData();
        // Both values are needed to resume at the package step. If either is missing, the wizard
        // starts from scratch, and stored cookies such as the current employee id are dropped.
        if (employeeId.HasValue && date.HasValue)
        {
            packageLaborData.Employee = DbObject<Employee>.Get(employeeId);
            packageLaborData.Date = date.Value;
            packageLaborData.CurrentStep = PackageLaborData.PackageStepNo;
        }
        else
        {
            CookieHelper.DeleteCookies(PackageData.CookiePrefix);
        }

        return this.View("Labor", packageLaborData);
    }

    /// <summary>
    /// The wizard state is rebuilt from the posted fields on every request, so each step's view
    /// must post back all of them.
    /// </summary>
    [System.Web.Mvc.HttpPost]
    public ActionResult Labor(
        int currentStep,
        int? packageId,
        int routingLineId,
        string scanedCode,
        DateTime? date,
        string submit,
        int? employeeId,
        decimal? quantity,
        decimal? scrapQty)
    {
        // A missing package id becomes 0 when the model is built.
        var packageLaborData = new PackageLaborData(currentStep, packageId ?? 0, routingLineId, employeeId, scanedCode, date, quantity, scrapQty);

        // When no named button was posted, the request is treated like an ordinary advance, as in
        // the default branch.
        if (submit != null)
        {
            switch (submit)
            {
                case "Zapisz":
                    return this.SaveActionResult(date, packageLaborData);
                case "Ustaw":
                    // "Ustaw" only has an effect when posted from the date step, where it moves on
                    // to the employee step. From any other step the model is shown again
                    // unchanged.
                    if (currentStep == PackageData.DateStepNo)
                    {
                        packageLaborData.CurrentStep = PackageLaborData.EmployeeStepNo;
                    }

                    break;
                default:
                    // Advancing and landing valid on the last step saves at once, without waiting
                    // for another "Zapisz" post.
                    packageLaborData.MoveNext();

                    if (packageLaborData.IsValid && packageLaborData.CurrentStep == PackageLaborData.LastStepNo)
                    {
                        return this.SaveActionResult(date, packageLaborData);
                    }

                    break;
            }
        }
        else
        {
            packageLaborData.MoveNext();

            if (packageLaborData.IsValid && packageLaborData.CurrentStep == PackageLaborData.LastStepNo)
            {
                return this.SaveActionResult(date, packageLaborData);
            }
        }

        if (!packageLaborData.IsValid)
        {
            // Step errors go under the same "error" key that SaveActionResult uses for save
            // failures.
            this.ModelState.AddModelError("error", packageLaborData.StepError);
        }

        return this.View("Labor", packageLaborData);
    }

    /// <summary>
    /// On success the next labor starts with an empty model carrying only the same date. On failure
    /// the posted model is kept, so the operator can correct it and retry.
    /// </summary>
    private ActionResult SaveActionResult(DateTime? date, PackageLaborData packageLaborData)
    {
        var result = HmSystemExtensions.InvokeInTransaction(packageLaborData.Save, true);
        if (result.Succeed)
        {
            return this.View("Labor", new PackageLaborData(date));
        }
        else
        {
            this.ModelState.AddModelError("error", result.ToString());
            return this.View("Labor", packageLaborData);
        }
    }

    public ActionResult Read()
    {
        CookieHelper.DeleteCookies(PackageData.CookiePrefix);
        return this.View("Read", new PackageReadData());
    }

    /// <summary>
    /// The optional parameters let ReadWeight call this action directly and pass the scale read
    /// result in readResult.
    /// </summary>
    [System.Web.Mvc.HttpPost]
    public ActionResult Read(
        int currentStep,
        int? packageId = null,
        decimal? weight = null,
        string scanedCode = null,
        DateTime? date = null,
        decimal? quantity = null,
        string submit = null,
        Result readResult = null)
    {
        var packageReadData = new PackageReadData(currentStep, packageId ?? 0, scanedCode, weight, date);

        if (submit != null)
        {
            switch (submit)
            {
                // "Nie" steps back one step through MovePrev.
                case "Nie":
                    packageReadData.MovePrev();
                    break;
                case "Zapisz":
                    // Same transactional save as SaveActionResult, but it returns the Read view
                    // and resets to a model keeping only the date.
                    var result = HmSystemExtensions.InvokeInTransaction(packageReadData.Save, true);
                    if (result.Succeed)
                    {
                        return this.View("Read", new PackageReadData(date));
                    }
                    else
                    {
                        this.ModelState.AddModelError("error", result.ToString());
                        return this.View("Read", packageReadData);
                    }
                case "Ustaw":
                    switch (currentStep)
                    {
                        case PackageData.DateStepNo:
                            packageReadData.CurrentStep = PackageReadData.PackageStepNo;
                            break;
                        // From the quantity step, the quantity is applied only when one was
                        // posted. The wizard then goes to the weight step if RegisterWeight is
                        // set, otherwise straight to the last step.
                        case PackageReadData.QtyStepNo:
                            if (quantity.HasValue)
                            {
                                packageReadData.SetQty(quantity.Value);
                            }

                            packageReadData.CurrentStep = packageReadData.RegisterWeight ? PackageReadData.WeightStepNo : PackageReadData.LastStepNo;
                            break;
                    }

                    break;
                default:
                    packageReadData.MoveNext();
                    break;
            }
        }
        else
        {
            packageReadData.MoveNext();
        }

        // Both messages can appear together: the step validation error and a failed weight read
        // passed in by ReadWeight.
        if (!packageReadData.IsValid)
        {
            this.ModelState.AddModelError("error", packageReadData.StepError);
        }

        if (readResult != null && readResult.Fail)
        {
            this.ModelState.AddModelError("error", readResult.ToString());
        }

        return this.View("Read", packageReadData);
    }

    /// <summary>
    /// Any view name other than "Read" gets a labor model at the date step, and only that model
    /// keeps routingLineId.
    /// </summary>
    public ActionResult SetDate(int packageId, string view, int routingLineId = 0)
    {
        switch (view)
        {
            case "Read":
            {
                var packageReadData = new PackageReadData(PackageData.DateStepNo, packageId, "", null, null);
                return this.View(view, packageReadData);
            }
            default:
            {
                var packageLaborData = new PackageLaborData(PackageData.DateStepNo, packageId, routingLineId, null, "", null, null, null);
                return this.View(view, packageLaborData);
            }
        }
    }

    /// <summary>
    /// Opens the read wizard at the quantity step, carrying over the weight and date from the
    /// previous step.
    /// </summary>
    public ActionResult SetQty(int packageId, decimal weight, DateTime? date)
    {
        return this.View("Read", new PackageReadData(PackageReadData.QtyStepNo, packageId, "", weight, date));
    }

    /// <summary>
    /// There are three cases. A manual entry shows the employee step for typing an id. An
    /// employeeId of 0 lists all employees, with the date passed through ViewBag. Otherwise the id
    /// is stored in the cookie "&lt;CookiePrefix&gt;.CurrentEmployeeId" and labor opens at the
    /// package step.
    /// </summary>
    public ActionResult ChooseEmployee(int employeeId, DateTime date, bool manual = false)
    {
        if (manual)
        {
            dynamic data = new PackageLaborData() {CurrentStep = PackageLaborData.EmployeeStepNo, Date = date};
            return this.View("Labor", data);
        }
        else if (employeeId == 0)
        {
            this.ViewBag.Date = date;
            return this.View("ChooseEmployee", Employee.All().Load());
        }
        else
        {
            CookieHelper.SetValue(string.Format("{0}.CurrentEmployeeId", PackageData.CookiePrefix), employeeId.ToString());
            return this.View("Labor", new PackageLaborData(PackageLaborData.PackageStepNo, 0, 0, employeeId, "", date, null, null));
        }
    }

    public ActionResult LastLabors()
    {
        var workCenterId = DeviceConfig.Current.DefaultWorkCenter.Id;
        // The list holds the 20 newest issues by descending Id, filtered to the default work
        // center of the current device configuration.
        return this.View(DbObject<PackageIssue>.Where(pr => pr.WorkCenterId == workCenterId).OrderByDesc(pi => pi.Id).Top(20).Load());
    }

    public ActionResult LastEmployeeLabors(int employeeId, DateTime issueDate)
    {
        var employee = DbObject<Employee>.Get(employeeId);
        // The view model is a tuple of the employee, the date, and that employee's issues for the
        // date, ordered newest first by Id.
        return this.View(new Tuple<Employee, DateTime, IEnumerable<PackageIssue>>(employee, issueDate, PackageIssue.Load(employee, issueDate).OrderByDescending(pi => pi.Id)));
    }

    public ActionResult LastReads()
    {
        var workCenterId = DeviceConfig.Current.DefaultWorkCenter.Id;
        return this.View(DbObject<PackageRead>.Where(pr => pr.WorkCenterId == workCenterId).OrderByDesc(pi => pi.Id).Top(20).Load());
    }

    /// <summary>
    /// Starts from the package's stored weight and replaces it only when GetWeight succeeds. It
    /// then re-enters the Read POST with step 1, no submit value and the read result. That triggers
    /// MoveNext and shows any read failure while keeping the stored weight.
    /// </summary>
    public ActionResult ReadWeight(int packageId, DateTime? date)
    {
        var result = new Result();
        var weight = DbObject<Package>.Get(packageId).Weight;
        var weightRead = PackageReadData.GetWeight(result);
        if (result.Succeed)
        {
            weight = weightRead;
        }

        return this.Read(1, packageId, weight, null, date, null, null, result);
    }
}
