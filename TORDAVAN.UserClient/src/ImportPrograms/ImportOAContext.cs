/*
 * Extends the base import context so that a blob value named by a file path is loaded from a grid
 * or scan file. The path is read from the input and translated, then the file's extension picks
 * the reader. The reader's packed result becomes the blob.
 */
using System;
using System.Collections.Generic;
using System.IO;

using log4net;

using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.GridDataImport;

using VELNENEX.Core;
using VELNENEX.Core.Types;
using static VELNENEX.Core.Types.Blob;

namespace TORDAVAN.UserClient.ImportPrograms
{
    public class ImportOAContext : VELNENEX.Core.ImportOAContext
    {
        public ImportOAContext(IRepository repository, string translationsPath, string filename) : base(repository, translationsPath, filename)
        {

        }

        /// <summary>
        /// Returns true only together with a packed blob. A missing path, a missing file, or any
        /// extension other than .krs or .sfn gives false, with blobValue left as BlobData.Empty.
        /// The extension test lowercases the name first, so "Data.KRS" is still read as a grid.
        /// </summary>
        public override bool _ImportBlob(HashSet<ImportSymbol> followers, out BlobData blobValue)
        {
            blobValue = BlobData.Empty;
            string strFile;
            string fileName = null;
            if (_readString(followers, out strFile))
            {
                fileName = _TranslatePath(strFile);
            }

            if (string.IsNullOrEmpty(fileName))
                return false;
            
            if( File.Exists(fileName))
            {
                if(fileName.ToLower().EndsWith(".krs"))
                {
                    try
                    {
                        GridDataImporter importer = new GridDataImporter(Formats.KRS);
                        GridData gridData = importer.ImportGridData(fileName);
                        blobValue = gridData.Pack();
                        Log.InfoFormat("grid read {0} -> {1}", strFile, fileName);
                        return true;
                    }
                    catch(GridDataImportException gridException)
                    {
                        Log.Error("Import failed", gridException);
                        return false;
                    }
                }
                if (fileName.ToLower().EndsWith(".sfn"))
                {
                    ScanData scanData = ScanData.ReadFromFile(fileName);
                    blobValue = scanData.Pack();
                    Log.InfoFormat("scan read {0} -> {1}", strFile, fileName);
                    return true;
                }


            }
            // This line is also reached for a file that exists but has an unrecognised extension,
            // so the "not found" message covers that case as well.
            Log.InfoFormat("Blob file not found {0} -> {1}", strFile, fileName);

            return false;

        }
    }
}
