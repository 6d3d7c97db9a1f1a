/*
 * Creates one Measurement when the TestData table has rows for the program id. It imports no
 * columns from those rows and only sets the name if it is empty. The result always has one
 * element: the new id, or ObjectID.Null when no row matches.
 */
using VELNENEX.Core;
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.ImportPrograms
{
    public class ImportLimesTestdata : ImportLimes
    {
        public ImportLimesTestdata(ImportLimesContext context) : base(context)
        {
        }

        public override ObjectID[] Execute(string name, string progID)
        {
            Measurement mess = null;

            string sel = @"SELECT * FROM TestData where ProgID = " + progID;

            if (m_Context.Select(sel))
            {
                System.Console.WriteLine(@"Import Testdata : {0}/{1}", name, progID);

                mess = m_Context.Repository.create<Measurement>(Measurement._ClassID, false);
                mess.ACL = m_Context.ACL;

                // Only an empty name is replaced by the name passed in by the caller.
                if (string.IsNullOrEmpty(mess.Name))
                {
                    mess.Name = name;
                }
            }

            // The same one-element result as the other importers, so callers handle them all
            // alike.
            ObjectID[] idArray = new ObjectID[1];
            if (mess != null)
            {
                idArray[0] = mess.ObjectID;
            }
            else
            {
                idArray[0] = ObjectID.Null;
            }

            return idArray;
        }
    }
}
