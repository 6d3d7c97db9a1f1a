/*
 * Defines fixed status IDs and turns them into readable names. IsSuccess accepts a null ID as well
 * as Success. _ToString compares an ID with each constant in turn and returns its name, or a
 * formatted fallback text that includes the ID.
 */
using System;
using VELNENEX.Core.Attributes;

namespace VELNENEX.Core.Status
{
    /// <summary>
    /// Being abstract with only static members, it cannot be instantiated directly and serves as a
    /// holder for the constants.
    /// </summary>
    public abstract class ID
    {
        /// <summary>
        /// Each status is an ObjectID parsed from a fixed GUID string. Code compares against these
        /// constants rather than against names.
        /// </summary>
        public static readonly ObjectID Success = new ObjectID("8253B88E-130C-486A-ACD1-2E9647BFB632");
        public static readonly ObjectID RepositoryNotFound = new ObjectID("8351E619-4A3A-4B32-B3F4-030179CD1C1A");
        public static readonly ObjectID ObjectNotFound = new ObjectID("C5DE9CDF-D03C-43D2-BB14-BF890B713575");
        public static readonly ObjectID ClassNotFound = new ObjectID("224401F1-39B0-4656-882B-5DD43A1CFD3C");
        public static readonly ObjectID ClassRequired = new ObjectID("C5E444CA-C50D-4A0C-9213-CCDB348DBE1A");
        public static readonly ObjectID ObjectAlreadyExists = new ObjectID("5EA51FC0-37CC-484F-90FA-C865516F96C9");
        public static readonly ObjectID ObjectNotAccessible = new ObjectID("18F137F7-672C-47CA-BC33-BD3F4D9E4D62");
        public static readonly ObjectID ClassNotAccessible = new ObjectID("E6DC87C5-BD81-484B-BF91-1FCC3FE6C29E");
        public static readonly ObjectID UserNotFound = new ObjectID("95ABBBEC-C3CE-4EA1-8D2A-D862C76AE247");
        public static readonly ObjectID InvalidPassword = new ObjectID("546F3055-6E1E-4F9C-A803-2C60D49FEE44");
        public static readonly ObjectID PasswordExpired = new ObjectID("95C58A8D-50BB-4114-A5F2-B985036FBF5C");
        public static readonly ObjectID SavingDatabase = new ObjectID("3EEC2DD6-E570-48E4-B026-773F45FD19C1");
        public static readonly ObjectID DatabaseSaved = new ObjectID("8E0A09E5-5F62-4954-8211-6FAC75D47393");
        public static readonly ObjectID FileLocked = new ObjectID("30D50430-C374-44A6-BC77-52EC87E7B594");
        public static readonly ObjectID UnknownMessage = new ObjectID("E7EAD0DE-7B05-40AF-92F6-6F7C963E505A");

        #region Methods

        /// <summary>
        /// Returns true for an ID that IsNull reports as null, or one equal to Success. Any other
        /// constant here, such as DatabaseSaved, is not counted as success.
        /// </summary>
        public static bool IsSuccess(ObjectID statusID)
        {
            return statusID.IsNull() || statusID == Success;
        }

        /// <summary>
        /// Checks the constants in declaration order. A new constant above needs a matching branch
        /// here, otherwise it gets the fallback text. Example: an ID equal to FileLocked returns
        /// "FileLocked", while an ID that is not listed returns the fallback with the ID formatted
        /// in by string.Format.
        /// </summary>
        public static string _ToString(ObjectID statusID)
        {
            if (statusID.Equals(Success))
            {
                return "Success";
            }
            else if (statusID.Equals(RepositoryNotFound))
            {
                return "RepositoryNotFound";
            }
            else if (statusID.Equals(ObjectNotFound))
            {
                return "ObjectNotFound";
            }
            else if (statusID.Equals(ClassNotFound))
            {
                return "ClassNotFound";
            }
            else if (statusID.Equals(ClassRequired))
            {
                return "ClassRequired";
            }
            else if (statusID.Equals(ObjectAlreadyExists))
            {
                return "ObjectAlreadyExists";
            }
            else if (statusID.Equals(ObjectNotAccessible))
            {
                return "ObjectNotAccessible";
            }
            else if (statusID.Equals(ClassNotAccessible))
            {
                return "ClassNotAccessible";
            }
            else if (statusID.Equals(UserNotFound))
            {
                return "UserNotFound";
            }
            else if (statusID.Equals(InvalidPassword))
            {
                return "InvalidPassword";
            }
            else if (statusID.Equals(PasswordExpired))
            {
                return "PasswordExpired";
            }
            else if (statusID.Equals(SavingDatabase))
            {
                return "SavingDatabase";
            }
            else if (statusID.Equals(DatabaseSaved))
            {
                return "DatabaseSaved";
            }
            else if (statusID.Equals(FileLocked))
            {
                return "FileLocked";
            }
            else if (statusID.Equals(UnknownMessage))
            {
                return "UnknownMessage";
            }
            else
            {
                return string.Format("Unkown status ID={0}", statusID);
            }
        }
        #endregion
    }
}
