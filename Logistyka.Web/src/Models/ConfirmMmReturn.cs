/*
 * Confirmation data whose document type is always Return; all other behaviour comes from
 * ConfirmMmDataBase.
 */
namespace Logistyka.Web.Models
{
    public class ConfirmMmReturn : ConfirmMmDataBase
    {
        public override ConfirmDocType DocType
        {
            get
            {
                return ConfirmDocType.Return;
            }
        }
    }
}
