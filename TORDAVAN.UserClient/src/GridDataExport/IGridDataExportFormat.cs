using System;
using System.IO;
using VELNENEX.Core;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;

namespace TORDAVAN.UserClient.GridDataExport
{
    /// <summary>
    /// Definiert ein Schnittstelle für den Schreibvorgang von GridData mit unterschiedlichen Speicherformaten
    /// Das Optimum wäre welcher auch für die Daten und Anzeige die von Bearbeitung gesonderte Objekt wie GridData benutz, aber dann noch für die parameterlosse Aufrufe gültig sind
    /// Momentan wird als Gerüst auf bestehende Objekte zugegriffen
    /// </summary>
    public interface IGridDataExportFormat
    {
        /// <summary>
        /// Extension matching the format that Write emits. Write only receives a Stream, never a
        /// path, so naming the file with this extension is up to the caller.
        /// </summary>
        String DefaultExtension { get; }

        /// <summary>
        /// Schreibt eine GridData Datei in den Bereich der durch die Streamstelle festgelegt wird.
        /// </summary>
        /// <param name="gridData">zu schreibener Datenblock</param>
        /// <param name="command">zur Messung gehörendes Kommando. IMMER vorhanden.</param>
        /// <param name="measurement">optionale Informationen zur Messung</param>
        /// <param name="stream">Stream in den die Datei ausgegeben wird</param>
        void Write(GridData gridData, Area command, Measurement measurement, Stream stream);
    }
}
