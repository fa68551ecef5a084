namespace Lorvirix.Manufacture.Business
{
    /// <summary>
    /// Work registered with its good and scrap quantity and its cost.
    /// </summary>
    public interface IManufactureLabor
    {
        decimal Quantity { get; set; }

        decimal ScrapQty { get; set; }

        decimal Cost { get; set; }
    }
}
