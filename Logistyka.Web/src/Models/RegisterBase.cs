using System.ComponentModel.DataAnnotations;
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Worm;

namespace Logistyka.Web.Models
{
    /// <summary>
    /// Model of the register wizard (RegisterBaseController): serial number, store, sales order and
    /// its line. The objects are read by id on each access, so a model rebuilt from route values is
    /// complete.
    /// </summary>
    public abstract class RegisterBase
    {
        /// <summary>
        /// ERP line feature that holds the ordinal number of the sales order line.
        /// </summary>
        protected const string OrdinaNoName = "Pozycja";

        protected RegisterBase()
        {
        }

        protected RegisterBase(int salesOrderId)
        {
            SetOrder(salesOrderId);
        }

        [Display(Name = "Numer w serii")]
        public int Serial { get; set; }

        [Display(Name = "Magazyn")]
        public int StoreId { get; set; }

        public Store Store => DbObject<Store>.Get(StoreId);

        [Display(Name = "Zamówienie")]
        public int SalesOrderId { get; set; }

        public SalesOrder SalesOrder => SalesOrderId > 0 ? SalesOrder.Get(SalesOrderId) : null;

        [Display(Name = "Pozycja zamówienia")]
        public int SalesOrderLineId { get; set; }

        public SalesOrderLine SalesOrderLine => SalesOrderLineId > 0 ? SalesOrderLine.Get(SalesOrderLineId) : null;

        /// <summary>
        /// Takes the order and fills the serial number and the store from it.
        /// </summary>
        public void SetOrder(int id)
        {
            SalesOrderId = id;
            var order = SalesOrder;
            if (order == null || order.IsNew)
                return;
            Serial = order.Serial;
            StoreId = order.StoreId;
        }
    }
}
