/*
 * Drives a labor-registration wizard through these steps: employee, package and routing operation,
 * quantity, scrap, then confirmation. The detailed constructor resolves the package and routing
 * line either from a scanned "routing#package" code or from ids. It also defaults Quantity to what
 * remains of the processable quantity. MoveNext checks the current step and advances, skipping the
 * quantity or scrap steps when the routing line's process does not need them. Save passes the
 * gathered values to Package.Issue, and the chosen employee is kept in a cookie between requests.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Lorvirix.Manufacture.Business;
using Worm;
using TimeLoggingType = Lorvirix.Manufacture.Business.TimeRegistrationMethod;

namespace Logistyka.Web.Models
{
    public class PackageLaborData : PackageData
    {
        public PackageLaborData()
        {
        }

        public PackageLaborData(DateTime? date) : base(PackageStepNo, date) { }
        public PackageLaborData(int currentStep, int packageId, int routingLineId, int? employeeId = null, string scanedCode = "", DateTime? date = null, decimal? quantity = null, decimal? scrapQty = null) : base(currentStep, date)
        {
            _scanedCode = scanedCode ?? string.Empty;

            // The greedy routing group takes everything up to the last '#', so "A#B#7" gives
            // routing "A#B" and package "7". Singleline lets the dot also match newlines.
            var ex = new Regex(@"^(?<routing>.*)#(?<package>.*)$", RegexOptions.Singleline);
            var match = ex.Match(_scanedCode);

            if (match.Success)
            {
                var packageShortcut = match.Groups["package"].Value;
                // The package is looked up by its shortcut, and the routing line is searched only
                // when that package has a parent.
                Package = Package.GetOrCreate(packageShortcut);
                if (Package.Parent != null)
                {
                    var routingShortcut = match.Groups["routing"].Value;
                    // Routing shortcuts are matched case-insensitively, first among the parent's
                    // direct children and then one level deeper. If neither search finds one, the
                    // field stays null and the RoutingLine getter yields an empty object.
                    var routingLine = Package.Parent.RoutingChildren.FirstOrDefault(rl => rl.Shortcut.Equals(routingShortcut, StringComparison.InvariantCultureIgnoreCase));
                    if (routingLine == null)
                        routingLine = Package.Parent.RoutingChildren.SelectMany(rl => rl.RoutingChildren).FirstOrDefault(rl => rl.Shortcut.Equals(routingShortcut, StringComparison.InvariantCultureIgnoreCase));

                    RoutingLine = routingLine;
                }
            }
            else
            {
                // When the scanned text does not match the pattern, the ids passed in decide the
                // package and routing line.
                Package = DbObject<Package>.Get(packageId);
                RoutingLine = DbObject<RoutingLine>.Get(routingLineId);
            }


            // Employee is assigned only when an id is given, because assigning also rewrites the
            // cookie; otherwise the getter falls back to the cookie value.
            if (employeeId != null)
                Employee = DbObject<Employee>.Get(employeeId);

            // The default quantity is what is left to register, never below zero. With 100
            // processable and 30 already registered it is 70; with 120 already registered it is 0.
            Quantity = quantity ?? Math.Max(ProceesQty - LaborQty, 0m);
            ScrapQty = scrapQty;
        }

        #region Constants
        public const int EmployeeStepNo = 1;
        public const int PackageStepNo = 2;
        public const int QtyStepNo = 3;
        public const int ScrapStepNo = 4;
        public const int LastStepNo = 5;

        /// <summary>
        /// The first placeholder takes the quantity already registered and the second the allowed
        /// maximum, both shown without decimals.
        /// </summary>
        private const string OverLaborError = "Ilość z poprzednich rejestracji {0:N0}. Podana ilość przekracza maksymalną ilość możliwą do rejestracji {1:N0}";
        #endregion

        #region Fields
        private readonly string _scanedCode;

        public decimal? ScrapQty;

        private RoutingLine _routingLine;
        public RoutingLine RoutingLine
        {
            get => _routingLine ?? new RoutingLine();
            set => _routingLine = value;
        }

        public Employee _employee;
        public Employee Employee
        {
            // With no employee assigned, the id stored in the cookie is used instead. The object
            // that GetOrCreate returns may be new, and the employee step rejects it through IsNew.
            get => _employee ?? DbObject<Employee>.GetOrCreate(CookieHelper.GetValue<int>(CookiePrefix + ".CurrentEmployeeId"));
            set
            {
                _employee = value;
                // Assigning null stores the id of an empty Employee in the cookie.
                CookieHelper.SetValue(CookiePrefix + ".CurrentEmployeeId", (value ?? new Employee()).Id.ToString());
            }
        }
        #endregion

        #region Properties
        public override string StepInfo
        {
            get
            {
                switch (CurrentStep)
                {
                    case EmployeeStepNo: return "Odczytaj kod pracownika lub wybierz z listy";
                    case PackageStepNo: return "Odczytaj kod czynności/numer paczki";
                    case QtyStepNo: return "Wprowadź ilość";
                    case ScrapStepNo: return "Wprowadź ilość uszkodzonych";
                    case LastStepNo: return "Zatwierdź zapis";
                }

                return base.StepInfo;
            }
        }
        public override string StepError
        {
            get
            {
                switch (CurrentStep)
                {
                    case EmployeeStepNo: return "Brak wybranego pracownika";
                    // The package-step message depends on which lookup failed: first an unknown
                    // package, then an unknown routing line. If both resolved, the failure was the
                    // quantity limit that MoveNext checks on this step.
                    case PackageStepNo: return !Package.IsNew ? (!RoutingLine.IsNew ? string.Format(OverLaborError, LaborQty, MaxQty) : "Błędny kod czynności " + _scanedCode) : "Błędny numer paczki " + _scanedCode;
                    case QtyStepNo: return Quantity > 0 ? string.Format(OverLaborError, LaborQty, MaxQty) : "Ilość musi być większa od 0";
                }

                return base.StepError;
            }
        }

        /// <summary>
        /// Registering scrap implies registering quantity, so a ByScrapQty process shows both the
        /// quantity step and the scrap step.
        /// </summary>
        public bool RegisterQty => RoutingLine.Process.QuanityMethod == QuanityMethodType.ByQty || RegisterScrap;
        public bool RegisterScrap => RoutingLine.Process.QuanityMethod == QuanityMethodType.ByScrapQty;
        public bool RegisterTime => RoutingLine.Process.TimeLogging != default(TimeLoggingType);

        /// <summary>
        /// The maximum is the processable quantity raised by the overproduction percentage setting,
        /// so 100 processable at 10% gives 110.
        /// </summary>
        private decimal? MaxQty => ProceesQty * (1m + Settings.Instance.MaxPackageOverproduction / 100m);
        /// <summary>
        /// Scales the routing line's quantity per BOM batch to the package size. For example, line
        /// quantity 2, batch size 10 and package quantity 50 give 10; without a base BOM the result
        /// is 0.
        /// </summary>
        private decimal ProceesQty { get => RoutingLine.BaseBom == null ? 0m : RoutingLine.Quantity / RoutingLine.BaseBom.BatchSize * Package.Quantity; }
        private decimal? _laborQty;
        private decimal LaborQty
        {
            get
            {
                // Sums the quantities already registered for this routing line across the
                // package's issues, skipping issues without labor. The cached field is overwritten
                // on every read.
                _laborQty = Package.Issues.Where(pi => pi.EmployeLabor?.RoutingLineId == RoutingLine.Id).Sum(pi => pi.EmployeLabor.Quantity);
                return _laborQty.Value;
            }
        }
        /// <summary>
        /// Issues recorded for the current employee on the selected date.
        /// </summary>
        public DbSet<PackageIssue> Issues { get => PackageIssue.Load(Employee, Date); }
        #endregion

        #region Methods
        public override void MoveNext()
        {
            switch (CurrentStep)
            {
                case EmployeeStepNo: IsValid = !Employee.IsNew; break;
                // When the process needs no quantity, this step checks the constructor's default
                // Quantity itself and skips ahead. Together with the final increment, this lands
                // on the confirmation step.
                case PackageStepNo:
                    IsValid = !Package.IsNew && !RoutingLine.IsNew;
                    if (IsValid && !RegisterQty)
                    {
                        IsValid = Quantity > 0 && (Quantity + LaborQty) <= MaxQty;

                        if (IsValid)
                        {
                            CurrentStep++;
                            if (!RegisterScrap)
                                CurrentStep++;
                        }
                    }
                    break;
                case QtyStepNo:
                    // Quantity must be positive and, added to earlier registrations, stay within
                    // MaxQty; when scrap is not registered, the scrap step is skipped as well.
                    IsValid = Quantity > 0 && (Quantity + LaborQty) <= MaxQty;
                    if (IsValid && !RegisterScrap)
                    {
                        CurrentStep++;
                    }
                    break;
                // The scrap step sets no IsValid, so whether it advances depends on the value
                // IsValid already holds.
                case ScrapStepNo: break;
            }

            // The final increment stops at LastStepNo, so the wizard never moves past
            // confirmation.
            if (IsValid && (CurrentStep != LastStepNo))
                CurrentStep += 1;
        }

        /// <summary>
        /// Quantity and scrap are passed as null when the process does not register them, so
        /// defaulted values are not saved.
        /// </summary>
        public override Result Save() => Package.Issue(Employee, RoutingLine, Date, RegisterQty ? Quantity : null, RegisterScrap ? ScrapQty : null);
        #endregion
    }
}
