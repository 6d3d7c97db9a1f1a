namespace TORDAVAN.UserClient.Data.PolyWorks
{
    /// <summary>
    /// Adds three double coordinates to the inherited Name; no unit is fixed here.
    /// </summary>
    public interface IPolyWorksPoint : IPolyWorksObject
    {
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
    }
}
