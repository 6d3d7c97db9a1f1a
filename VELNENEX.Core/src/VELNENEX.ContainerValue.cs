/*
 * Observable collection used as a container's value. It adds no members, so equality stays
 * reference-based.
 */
using System.Collections.ObjectModel;

using VELNENEX.Core;

namespace VELNENEX.Core
{
  public class ContainerValue<TComponentType>
    :
    ObservableCollection<TComponentType>
  {
    public ContainerValue ()
    {
    }
  }
}
