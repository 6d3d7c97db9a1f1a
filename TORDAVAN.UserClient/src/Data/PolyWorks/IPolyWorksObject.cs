using System;

namespace TORDAVAN.UserClient.Data.PolyWorks
{
    /// <summary>
    /// Common base of IPolyWorksPoint; the only member they share is a settable Name.
    /// </summary>
    public interface IPolyWorksObject
    {
        String Name { get; set; }
    }
}
