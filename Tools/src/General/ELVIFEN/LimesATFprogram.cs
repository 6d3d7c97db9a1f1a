using System.Collections.Generic;

namespace Tools.General.ELVIFEN
{
    /// <summary>Program record of a LIMES .ATF file: its lines in order.</summary>
    public class LimesATFprogram : LimesATFcommand
    {
        public LimesATFprogram()
        {
            ProgramLines = new List<LimesATFprogramline>();
        }

        public string ProgramName { get; set; }

        public List<LimesATFprogramline> ProgramLines { get; private set; }
    }
}
