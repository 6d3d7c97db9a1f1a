using System.Collections.Generic;

namespace Tools.General.ELVIFEN
{
    /// <summary>Program record of a LIMES .ATF file: its lines in order.</summary>
    public class LimesATFprogram : LimesATFcommand
    {
        public LimesATFprogram()
        {
            ProgramLines = new List<LimesATFprogramline>();
            Comments = new List<string>();
        }

        public string ProgramName { get; set; }

        public List<LimesATFprogramline> ProgramLines { get; private set; }

        /// <summary>Comment lines of the program record.</summary>
        public List<string> Comments { get; private set; }

        /// <summary>The comment lines joined by line breaks.</summary>
        public string GetComment()
        {
            return string.Join("\r\n", Comments);
        }
    }
}
