/*
 * An ItemLocator subtype that adds nothing of its own.
 */
namespace VELNENEX.Core {
  public class FieldLocator : ItemLocator {
    public FieldLocator() {
    }
  }
}
