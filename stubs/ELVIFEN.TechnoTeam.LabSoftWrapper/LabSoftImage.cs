// Stand-in for a LabSoft image buffer of the TechnoTeam LabSoft wrapper: the image of the given
// type that the last capture left in LabSoft.
using System;
using System.IO;

namespace ELVIFEN.TechnoTeam.LabSoftWrapper
{
    public class LabSoftImage
    {
        private readonly float[,] m_Data;

        public LabSoftImage(int dataType)
        {
            if (dataType != (int)CamDataType.CAM_DT_LID)
                throw new ArgumentException("Unknown LabSoft image type " + dataType);
            m_Data = LabSoftCamera.LastImage;
        }

        /// <summary>
        /// Writes the image as a PF file (see LuminanceImage.SaveAsPF).
        /// </summary>
        public void Save(string filename)
        {
            if (m_Data == null)
                throw new InvalidOperationException("No image captured.");
            if (!LabSoftCamera.WritePF(filename, m_Data))
                throw new IOException("Can't write " + filename);
        }
    }
}
