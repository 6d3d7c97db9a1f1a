namespace Tools.General.ELVIFEN
{
    /// <summary>
    /// One program line of a LIMES .ATF file: the command code (POINT, COLOR, MAXIMUM, SCANX,
    /// SCANY, SCANH, SCANV), its parameters X1..X3 / Y1..Y3, limits, unit and speed, and the
    /// results (minimum and maximum with positions, colour values, raw result data).
    /// </summary>
    public class LimesATFprogramline : LimesATFcommand
    {
        public string PCode { get; set; }
        public string PName { get; set; }

        public float PX1 { get; set; }
        public float PX2 { get; set; }
        public float PX3 { get; set; }
        public float PY1 { get; set; }
        public float PY2 { get; set; }
        public float PY3 { get; set; }

        public float PMin { get; set; }
        public float PMax { get; set; }

        /// <summary>Unit code: 1 = cd, otherwise lx.</summary>
        public int PUnit { get; set; }

        /// <summary>Scan speed code.</summary>
        public int PSpeed { get; set; }

        public float Value { get; set; }
        public float HValue { get; set; }
        public float VValue { get; set; }
        public float MinValue { get; set; }
        public float HminValue { get; set; }
        public float VminValue { get; set; }

        /// <summary>Colour results: x, z and colour temperature.</summary>
        public float XValue { get; set; }
        public float ZValue { get; set; }
        public float TcValue { get; set; }

        /// <summary>Raw result data of scans and areas; null for single values.</summary>
        public LimesATFresult Result { get; set; }
    }
}
