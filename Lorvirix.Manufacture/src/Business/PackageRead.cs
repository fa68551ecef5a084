/*
 * Odczyt paczki at a work center, with the weight it had.
 */
using System;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("PackageRead")]
    public class PackageRead : ManufactureObject<PackageRead>
    {
        private Package _package;
        private WorkCenter _workCenter;

        /// <summary>
        /// Indexed because Package.Readings loads readings by package id.
        /// </summary>
        [DbField(FieldFlags.Indexed)]
        public int PackageId { get; set; }

        /// <summary>
        /// Package.Read allows only one reading per package at each work center.
        /// </summary>
        [DbField]
        public int WorkCenterId { get; set; }

        [DbField]
        public DateTime ReadDate { get; set; }

        /// <summary>
        /// A copy of Package.Weight taken when the reading is made; later changes to the package do
        /// not change it.
        /// </summary>
        [DbField(18, 4)]
        public decimal Weight { get; set; }

        public Package Package
        {
            get => _package ?? (_package = DbObject<Package>.Get(PackageId));
            set { PackageId = value?.Id ?? ZeroId; _package = value; }
        }

        public WorkCenter WorkCenter
        {
            get => _workCenter ?? (_workCenter = DbObject<WorkCenter>.Get(WorkCenterId));
            set { WorkCenterId = value?.Id ?? ZeroId; _workCenter = value; }
        }

        /// <summary>
        /// Drops cached objects so the next reads reload them from the current ids.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _package = null;
            _workCenter = null;
        }
    }
}
