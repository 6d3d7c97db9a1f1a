using System;
using VELNENEX.Core;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;
using System.IO;

namespace TORDAVAN.UserClient.GridDataImport
{
    /// <summary>
    /// Schnittstelle für den Einlesevorgang von Messdateien.
    /// </summary>
    /// <remarks>
    /// Die Struktur ist so aufgebaut, dass verschiedene Dateien automatisch erkannt und korrekt eingelesen werden können.
    /// Die Dateien sind sehr unterschiedlich aufgebaut und die Metadaten sind ebenso nicht standardisiert.
    /// Aus anderen Messungen wurden Informationen aus den Dateinamen und deren Verzeichnissen und/oder Informationen aus der Datei
    /// extrahiert, verdichtet und in einem speziellen Commando abgelegt.
    /// <para />
    /// Viele Deklarationen/ Entscheidungen erinnern an die Deklaration/ Entscheidung in xtcFTHLVL10 (LV-Bilder).
    /// </remarks>
    public interface IGridDataImportFormat
	{				
		String DefaultExtension { get; }

        /// <summary>
        /// Gets both the stream and fileName, because metadata may come from the file name as well
        /// as from the content.
        /// </summary>
        GridData Import(Stream stream, String fileName);

        /// <summary>
        /// Fill takes no stream or file name, so whatever it fills in must come from state the
        /// instance keeps, such as from an earlier Import.
        /// </summary>
        void Fill(Area command);

		void Fill(Measurement measurement);

		void ClearCache();
	}
}
