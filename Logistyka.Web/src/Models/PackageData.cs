/*
 * Abstract base for package step-wizard data. It adds a registration date, an optional quantity
 * and a package to the step tracking inherited from StepData, and leaves persisting to subclasses
 * through Save. The Package and Parent getters return fresh empty objects in place of null, so
 * callers can read them without null checks.
 */
using System;
using Worm;
using Lorvirix.Manufacture.Business;

namespace Logistyka.Web.Models
{
    public abstract class PackageData : StepData
    {
        #region Constructors

        protected PackageData()
        {
            Date = Factory.DbNow;
        }
        protected PackageData(int currentStep, DateTime? date) : base(currentStep)
        {
            // A null date or DateTime.MinValue falls back to the database clock, so Date is always
            // filled.
            Date = date == null || date == DateTime.MinValue ? Factory.DbNow : date.Value;
        }
        #endregion

        #region Properties
        public const int DateStepNo = 14;

        public decimal? Quantity;
        public DateTime Date;
        
        public Package _package;

        public abstract Result Save();
        public Package Package
        {
            get => _package ?? new Package();
            set => _package = value;
        }
        public RoutingLine Parent { get => Package.Parent ?? new RoutingLine(); }

        public static string CookiePrefix { get { return "Package"; } }

        public override string StepInfo
        {
            get
            {
                // Only the date step has its own prompt here; every other step uses the base text.
                switch (CurrentStep)
                {
                    case DateStepNo: return "Wprowadź datę";                    
                }

                return base.StepInfo;
            }
        }

        #endregion
    }
}
