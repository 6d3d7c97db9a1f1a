/*
 * Stores the file name handed to its constructor in a private field.
 */
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Devices
{
  public class ImportUDBContext
  {
    private string _udbFilename;

    public ImportUDBContext(IRepository repository, ObjectID aclID, string udbFilename)
    {
      _udbFilename = udbFilename;
    }
  }
}
