/*
 * Unit-of-measure symbols for pieces and square metres.
 */
namespace Logistyka.Web.Models;

public class UnitName
{
    public const string Pcs = "szt";
    public const string Area = "m2";
}
