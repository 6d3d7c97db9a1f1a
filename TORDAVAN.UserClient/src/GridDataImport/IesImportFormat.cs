/*
 * Loads an IES document and turns its candela table into a GridData in candela. Only Type A
 * photometry with both angle lists is accepted. Values are scaled by the candela multiplier, and
 * the grid's date is taken from the document's keywords. Loader I/O and parse errors map to import
 * I/O and format exceptions, and the last loaded document is kept until ClearCache.
 */
using System;
using System.IO;
using static TORDAVAN.General.Result;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;
using Tools.Lighting.IES;

namespace TORDAVAN.UserClient.GridDataImport
{
    /// <summary>
    /// Provides import from IESA:LM-63-1995 IES Files
    /// </summary>
    public class IesImportFormat : IGridDataImportFormat
    {
        private IesDocument _lastDocument;

        public string DefaultExtension => "ies";

        public GridData Import(Stream stream, string fileName)
        {
            try
            {
                _lastDocument = IesDocument.Load(stream);
                return Import(_lastDocument);
            }
            catch (IesIoException e)
            {
                throw new GridDataImportIoException(e);
            }
            catch (IesParseException e)
            {
                throw new GridDataImportFormatException(e);
            }
        }

        public GridData Import(IesDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (document.HorizontalAngles == null || document.VerticalAngles == null)
            {
                throw new GridDataImportFormatException("Angles not set");
            }

            if (document.PhotometricType != IesPhotometricType.TypeA)
            {
                throw new GridDataImportFormatException("Only Photometric Type A is currently supported");
            }

            var gridData = new GridData(document.HorizontalAngles, document.VerticalAngles, 0, ResultUnit.cd);

            SetValues(gridData, document);
            // Runs only after every cell is filled, so the range reflects the scaled values.
            gridData.UpdateMinMax();
            SetDate(gridData, document);

            return gridData;
        }

        private void SetValues(GridData gridData, IesDocument document)
        {
            for (int x = 0; x < gridData.XCount; x++)
            {
                for (int y = 0; y < gridData.YCount; y++)
                {
                    // Each stored value is the raw table value times CandelaMultiplier, e.g. 100
                    // with a multiplier of 0.5 gives 50.
                    gridData[y, x] = document.CandelaValues[x, y] * document.CandelaMultiplier;    // note YX index swap!
                }
            }
        }

        private void SetDate(GridData gridData, IesDocument document)
        {
            // The test date wins over the issue date, which wins over the plain date; if none is
            // present, the grid's date is left untouched.
            var date = document.KeywordMap.TestDateAsDateTime
                       ?? document.KeywordMap.IssueDateAsDateTime
                       ?? document.KeywordMap.DateAsDateTime;

            if (date == null)
            {
                return;
            }

            gridData.DateTime = date.Value;
        }

        public void Fill(Area command)
        {
        }

        public void Fill(Measurement measurement)
        {
        }

        public void ClearCache()
        {
            _lastDocument = null;
        }
    }
}
