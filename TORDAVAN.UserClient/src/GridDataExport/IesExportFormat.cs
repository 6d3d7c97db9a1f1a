/*
 * Exports a grid as an IES photometric document. Write calls ToIesDocument, which first runs
 * Preprocess on the caller's grid, then builds a Type A document under strict LM-63 compatibility,
 * copies the angle lists and transposes the values. Saving to the stream comes last, and each
 * library exception is rewrapped as the matching export exception.
 */
using System;
using System.IO;
using System.Linq;
using static TORDAVAN.General.Result;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;
using Tools.Lighting.IES;

namespace TORDAVAN.UserClient.GridDataExport
{
    /// <summary>
    /// Provides export to IES Files
    /// </summary>
    public class IesExportFormat : IGridDataExportFormat
    {
        public string DefaultExtension => "ies";

        public void Write(GridData gridData, Area command, Measurement measurement, Stream stream)
        {
            // Preprocessing changes the caller's gridData in place, converting it to candela
            // before any write.
            var document = ToIesDocument(gridData);

            // Only saving is guarded here; failures in Preprocess already arrive as
            // GridDataExportFormatException.
            try
            {
                document.Save(stream);
            }
            catch (IesIoException e)
            {
                throw new GridDataExportIoException(e);
            }
            catch (IesValidationException e)
            {
                throw new GridDataExportFormatException(e);
            }
        }

        public void Preprocess(GridData gridData)
        {
            try
            {
                // Conversion runs before the spherical check, so a grid rejected below has already
                // been changed to candela.
                gridData.ConvertToCandela();
            }
            catch (InvalidOperationException e)
            {
                throw new GridDataExportFormatException("Cannot convert data to Candela", e);
            }

            if (!gridData.IsSphere)
            {
                throw new GridDataExportFormatException("Coordinate system must be spherical");
            }
        }

        /// <summary>
        /// Public so a caller can get the document without saving it, but the caller's grid is
        /// still changed in place by Preprocess.
        /// </summary>
        public IesDocument ToIesDocument(GridData gridData)
        {
            Preprocess(gridData);

            var document = new IesDocument
                           {
                               PhotometricType = IesPhotometricType.TypeA,
                               KeywordMap = { TestDateAsDateTime = gridData.DateTime },
                               CompatibilitySettings = IesCompatibilitySettings.StrictLm63
                           };
            // Every exported document carries this fixed ORIGIN keyword.
            document.KeywordMap.AddCustomKeyword("ORIGIN", "ELVIFEN SoLiT");
            // X positions become horizontal angles and Y positions become vertical angles, which
            // matches the dimensions of CandelaValues below.
            document.HorizontalAngles = gridData.XPositions.ToArray();
            document.VerticalAngles = gridData.YPositions.ToArray();

            // The array is laid out [horizontal, vertical], the reverse of the grid's [y, x]
            // order.
            document.CandelaValues = new float[gridData.XCount, gridData.YCount];

            int nInvalidValues = 0;

            // Example: with XCount 3 and YCount 2, grid value [1, 2] is stored at CandelaValues[2,
            // 1].
            for (int x = 0; x < gridData.XCount; x++)
            {
                for (int y = 0; y < gridData.YCount; y++)
                {
                    // Non-finite values are written as 0. The count is kept but not used.
                    if (float.IsNaN(gridData[y, x]) || float.IsInfinity(gridData[y, x]))
                    {
                        document.CandelaValues[x, y] = 0;
                        nInvalidValues++;
                    }
                    else
                    {
                        document.CandelaValues[x, y] = gridData[y, x];
                    }
                }
            }

            return document;
        }
    }
}
