using System.Collections.Generic;

namespace Tools.General.ELVIFEN
{
    /// <summary>Sample (measurement header) record of a LIMES .ATF file with its lamp and program.</summary>
    public class LimesATFsample : LimesATFcommand
    {
        public LimesATFsample()
        {
            Comments = new List<string>();
        }

        public string TestName { get; set; }

        public string TestOperator { get; set; }

        public string TestDate { get; set; }

        /// <summary>Number of the photometer head used.</summary>
        public int TestHeadNr { get; set; }

        /// <summary>Unit name of the test head, e.g. "lx" or "cd".</summary>
        public string TestUnit { get; set; }

        /// <summary>Test distance in meters.</summary>
        public float TestDistance { get; set; }

        public LimesATFlamp Lamp { get; set; }

        public LimesATFprogram Program { get; set; }

        public List<string> Comments { get; private set; }

        /// <summary>The comment lines joined by line breaks.</summary>
        public string GetComment()
        {
            return string.Join("\r\n", Comments);
        }
    }
}
