using TORDAVAN.UserClient.Commands;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.InputValidation
{
  /// <summary>
  /// Indicates the bulb does not have any ratio=100 working point so there is
  /// no central working point stateful. If the user selects a working point
  /// as center, all other working points will use it as reference.
  /// </summary>
  public class WorkingPointRatioRequiredException : InputValidationException
  {
    /// <summary>
    /// Bulb that has no ratio=100 working point.
    /// </summary>
    public ObjectID Bulb { get; }
    public ObjectID WorkingPoint { get; }
    public ObjectID RatioBase { get; }

    /// <summary>
    /// Only ids are carried; the base receives null for its two further arguments.
    /// </summary>
    public WorkingPointRatioRequiredException(Command command, ObjectID bulb, ObjectID workingPoint, ObjectID ratioBase) : base(command, null, null)
    {
      Bulb = bulb;
      WorkingPoint = workingPoint;
      RatioBase = ratioBase;
    }
  }
}
