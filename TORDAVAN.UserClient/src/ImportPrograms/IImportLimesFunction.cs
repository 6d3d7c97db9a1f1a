using VELNENEX.Core;

namespace TORDAVAN.UserClient.ImportPrograms
{
    public interface IImportLimesFunction {
        /// <summary>
        /// Returns an array, so one call can yield several ObjectIDs.
        /// </summary>
        ObjectID[] Execute(string name, string progID, string lineID);

	}
}
