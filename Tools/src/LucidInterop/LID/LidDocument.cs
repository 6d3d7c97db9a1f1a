namespace Tools.LucidInterop.LID
{
    /// <summary>
    /// A LucidShape LID light intensity distribution: name, scale, angle type, sample counts,
    /// angle ranges and the intensity matrix.
    /// </summary>
    /// <remarks>
    /// The byte layout of a LID file is not known here (the repository holds no LID file and no
    /// LucidShape interop code), so <see cref="WriteToStream"/> checks the document and then
    /// reports that it cannot be written.
    /// </remarks>
    public class LidDocument
    {
        public LidDocument()
        {
            Scale = 1;
            AngleType = LidAngleType.Spherical;
            Sizes = new LidSizes();
            ParameterRange = new LidParameterRange();
        }

        public string Name { get; set; }

        public float Scale { get; set; }

        public LidAngleType AngleType { get; set; }

        public LidSizes Sizes { get; private set; }

        public LidParameterRange ParameterRange { get; private set; }

        public LidIntensityMatrix IntensityMatrix { get; set; }

        /// <summary>
        /// Throws <see cref="InvalidLidException"/> if the matrix is missing or does not match
        /// the sizes, else <see cref="LidSaveException"/> because the LID layout is unknown.
        /// </summary>
        public void WriteToStream(System.IO.Stream stream)
        {
            if (IntensityMatrix == null)
                throw new InvalidLidException("Intensity matrix missing");
            if (IntensityMatrix.USize != Sizes.USize || IntensityMatrix.VSize != Sizes.VSize)
                throw new InvalidLidException("Intensity matrix does not match the sizes");
            if (Sizes.USize < 1 || Sizes.VSize < 1)
                throw new InvalidLidException("Empty intensity distribution");
            throw new LidSaveException("The LucidShape LID file layout is not available; the document cannot be written");
        }
    }
}
