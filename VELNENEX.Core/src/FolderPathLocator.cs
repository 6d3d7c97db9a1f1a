/*
 * Resolves a path of names below a root dictionary, one segment per level, and can create what is
 * missing. The public Get overloads never create and the GetOrCreate overloads do; both split a
 * string path at the separator and end in the private recursive GetOrCreate. Every segment but the
 * last is looked up as a Dictionary and the last one as T. The read check, name matching, write
 * check and ACL mode come from the settable properties and apply at each step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELNENEX.Core.Access;
using VELNENEX.Core.Exceptions;
using VELNENEX.Core.ObjectAccess;

namespace VELNENEX.Core
{
    /// <summary>
    ///     This class provides search paths for folders by traversing folders and subfolders.
    ///     The class is configurable including access checks, case handling and ACL assignment.
    /// 
    ///     Example: Get the instance of the folder 'Bar' within the folder 'Foo 'within the root folder of the object 'Base' at path Base/Foo/Bar
    ///         Dictionary root = (object instance);
    ///         Dictionary folder = new FolderPathLocator( root ).Get("Foo/Bar", '/');
    /// </summary>
    public class FolderPathLocator
    {
        public FolderPathLocator( Dictionary root )
        {
            Root = root;
        }

        /// <summary>
        ///     The object instance the search starts at
        /// </summary>
        public Dictionary Root { get; }

        public bool VerifyReadAccessRights { get; set; }
        public bool VerifyWriteAccessRights { get; set; }

        public bool IgnoreCase { get; set; }

        public AclAssignmentMode AclAssignmentMode { get; set; }
        public ObjectID CustomAcl { get; set; }

        public Dictionary Get( string path, char separator )
        {
            return Get<Dictionary>(path, separator);
        }

        public Dictionary Get( params string[] path )
        {
            return Get<Dictionary>(path);
        }

        public T Get<T>( string path, char separator ) where T : Object
        {
            // Example: "Foo/Bar" with '/' gives Foo and Bar; Foo is found in Root as a Dictionary,
            // then Bar inside it as T.
            var segments = path.Split(separator);
            return Get<T>(segments);
        }

        public T Get<T>( params string[] path ) where T : Object
        {
            return GetOrCreate<T>(Root, path, false);
        }

        public Dictionary GetOrCreate( string path, char separator )
        {
            return GetOrCreate<Dictionary>(path, separator);
        }

        public Dictionary GetOrCreate( params string[] path )
        {
            return GetOrCreate<Dictionary>(path);
        }

        public T GetOrCreate<T>( string path, char separator ) where T : Object
        {
            var segments = path.Split(separator);
            return GetOrCreate<T>(segments);
        }

        public T GetOrCreate<T>( params string[] path ) where T : Object
        {
            return GetOrCreate<T>(Root, path, true);
        }

        private T GetOrCreate<T>( Dictionary folder, string[] path, bool canCreate ) where T : Object
        {
            if (folder == null) return null;
            // A null or empty segment array returns the starting folder itself cast to T, which is
            // null when the folder is not a T.
            if (path == null || path.Length == 0) return folder as T;
            if (path.Length == 1) return GetOrCreateSubObject<T>(folder, path[0], canCreate);

            // If an intermediate name exists but is not a Dictionary, the cast yields null and the
            // whole lookup returns null without creating anything.
            var nextFolder = GetOrCreateSubObject<Dictionary>(folder, path[0], canCreate);
            var remainingPath = path.Skip(1).ToArray();
            return GetOrCreate<T>(nextFolder, remainingPath, canCreate);
        }

        private T GetOrCreateSubObject<T>( Dictionary folder, string name, bool canCreate ) where T : Object
        {
            if (folder == null) return null;
            // Read access is checked on every folder passed through, before its children are
            // searched.
            if (VerifyReadAccessRights) PermissionHelper.VerifyIsReadable(folder);

            var subObject = folder._Search(name, IgnoreCase);
            // A found object of the wrong type comes back as null; a new object is created only
            // when nothing with that name exists.
            if (subObject != null) return subObject as T;
            if (canCreate) return CreateSubObject<T>(folder, name);

            return null;
        }

        private T CreateSubObject<T>( Dictionary folder, string name ) where T : Object
        {
            if (folder == null) return null;
            // Checked on the folder that receives the new object, and only when something must be
            // created.
            if (VerifyWriteAccessRights) PermissionHelper.VerifyIsWriteable(folder, false);

            var subObject = folder._Repository.Create<T>();
            if (subObject == null) return null;

            // Name and ACL are set before the object is appended to the folder's Objects.
            subObject.Name = name;
            AssignAcl(folder, subObject);
            folder.Objects.Append(subObject);
            return subObject;
        }

        private void AssignAcl( Dictionary folder, Object subObject )
        {
            // Parent copies the folder's ACL ID, CurrentUser leaves the ACL as Create returned it,
            // and Custom uses CustomAcl; any other value throws.
            switch (AclAssignmentMode)
            {
                case AclAssignmentMode.Parent:
                    subObject.ACL = folder.ACL;
                    break;
                case AclAssignmentMode.CurrentUser:
                    break;
                case AclAssignmentMode.Custom:
                    subObject.ACL = CustomAcl;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
