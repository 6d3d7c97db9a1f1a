/*
 * Imports an XML file into a repository through an import context, then links each top-level
 * object it returns into a given container. ImportXML picks the context type from the repository
 * behind dictValue and applies the skip, append and replace options. It runs ImportFile and, on
 * success, passes the returned IDs to AppendImportedObjects, which sends each one through the
 * filters in AppendImportedObject. The process working-set size is logged before the import, after
 * it and after appending.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Tools.General;

namespace VELNENEX.Core
{
    public class ImportContextHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns null when ImportFile reports anything but Success; otherwise returns the
        /// imported main IDs, including when none were appended, for example with a null container.
        /// </summary>
        public static List<ObjectID> ImportXML(Application application, IRepository repository, Object dictValue, IContainerValueProperty<ObjectID> container, ObjectID defaultACLID, string filename, bool skipClass = false, bool append = false, string replaceText = null)
        {
            Log.InfoFormat("Import XML : {0} -> {1} skip class:{2}", filename, dictValue._FullPath('.'), skipClass);

            long dbg_workingset_bytes = Process.GetCurrentProcess().WorkingSet64;
            Log.InfoFormat("Process.WorkionSet64 {0} before import", Util.BytesWithUnit(dbg_workingset_bytes));

            ImportContext importContext;

            // A ProxyRepository gets a RemoteImportContext and any other repository a plain
            // ImportContext; both receive the directory part of filename.
            if (dictValue._Repository is ProxyRepository)
                importContext = new RemoteImportContext(application, dictValue._Repository, defaultACLID, Path.GetDirectoryName(filename));
            else
                importContext = new ImportContext(application, dictValue._Repository, defaultACLID, Path.GetDirectoryName(filename));

            importContext.SkipClass = skipClass;
            // The append flag is inverted here, so append=false sets ClearContainer to true.
            importContext.ClearContainer = !append;
            importContext.SetReplaceTextOption(replaceText);

            var status = importContext.ImportFile(filename, out var mainObjects);
            if (status != Status.ID.Success)
                return null;

            dbg_workingset_bytes = Process.GetCurrentProcess().WorkingSet64;
            Log.InfoFormat("Process.WorkionSet64 {0} after import", Util.BytesWithUnit(dbg_workingset_bytes));

            AppendImportedObjects(dictValue, container, mainObjects);
            return mainObjects;
        }

        /// <summary>
        /// Returns before the loop for a null container or a null or empty list, so the
        /// after-append memory line is logged only when there were IDs to process.
        /// </summary>
        private static void AppendImportedObjects(Object dictValue, IContainerValueProperty<ObjectID> container, List<ObjectID> mainObjects)
        {
            if (container == null || mainObjects == null || mainObjects.Count == 0)
                return;

            foreach (ObjectID obj in mainObjects)
                AppendImportedObject(dictValue, container, obj);

            long dbg_workingset_bytes = Process.GetCurrentProcess().WorkingSet64;
            Log.InfoFormat("Process.WorkionSet64 {0} after appending imported objects", Util.BytesWithUnit(dbg_workingset_bytes));
        }

        /// <summary>
        /// The guards run in order and each returns early: invalid IDs silently, then the root
        /// alias, the folder's own ID and IDs already in the container, each with a warning. Only
        /// an ID that passes all four is appended, with Standard.ObjectClassID as its class.
        /// </summary>
        private static void AppendImportedObject(Object dictValue, IContainerValueProperty<ObjectID> container, ObjectID mainObject)
        {
            // append invalid-> do nothing
            if (!mainObject.IsValid())
                return;

            // check mainObject is RootAliasID
            if (mainObject == Standard.RootAliasID)
            {
                Log.WarnFormat("Imported ID == RootAliasID : {0}", mainObject.ToString());
                return;
            }

            // check mainObject is dictValue
            else if (dictValue.ObjectID == mainObject)
            {
                Log.WarnFormat("Imported ID == dictValue.ID : {0}", mainObject.ToString());
                return;
            }

            // check main objct is already a member of container
            else if (container.ContainsID(mainObject))
            {
                Log.WarnFormat("Folder {0}[{1}] already contains ID : {2}", dictValue._FullPath('.'), dictValue.ObjectID, mainObject.ToString());
                return;
            }

            container.Append(Standard.ObjectClassID, mainObject);
        }
    }
}
