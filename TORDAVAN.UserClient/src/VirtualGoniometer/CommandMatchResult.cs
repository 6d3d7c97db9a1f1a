using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.VirtualGoniometer
{
    /// <summary>
    /// The result of matching one target command of a program against the commands of a stored
    /// source measurement: the best source candidate and its rating. Each source that implements
    /// IConvertCommands is asked through CanConvert; the rating of a source is the rating of the
    /// last (most specific) message it returns, and the best source is the first one with the
    /// highest rating. A target that converts nothing (no IConvertCommands, e.g. a goto or wait)
    /// is a MetaCommand that runs as it is; a missing target is Ignored.
    /// </summary>
    public class CommandMatchResult
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public Command TargetCommand { get; private set; }
        public Command BestSourceCommandCandidate { get; private set; }
        public MatchRatings MatchRating { get; private set; }

        public CommandMatchResult(Command target, List<Command> sources, float[] relativeZero)
        {
            TargetCommand = target;
            if (target == null)
            {
                MatchRating = MatchRatings.Ignored;
                return;
            }
            if (!(target is IConvertCommands))
            {
                MatchRating = MatchRatings.MetaCommand;
                BestSourceCommandCandidate = target;
                return;
            }
            MatchRating = MatchRatings.Unknown;
            if (sources == null)
                return;
            foreach (Command source in sources)
            {
                var converter = source as IConvertCommands;
                if (converter == null)
                    continue;
                List<MatchMessage> messages;
                try
                {
                    messages = converter.CanConvert(source, target, relativeZero);
                }
                catch (Exception ex)
                {
                    Log.Warn($"CanConvert from {source} to {target} failed: {ex.Message}");
                    continue;
                }
                if (messages == null || messages.Count == 0)
                    continue;
                MatchRatings rating = messages[messages.Count - 1].MatchRating;
                if (BestSourceCommandCandidate == null || rating > MatchRating)
                {
                    MatchRating = rating;
                    BestSourceCommandCandidate = source;
                }
            }
        }

        /// <summary>Matches one target command against the source commands.</summary>
        public static CommandMatchResult MatchCommand(Command target, List<Command> sources, float[] relativeZero)
        {
            return new CommandMatchResult(target, sources, relativeZero);
        }

        /// <summary>
        /// Matches every command of the program, with nested programs flattened in order; one
        /// result per command.
        /// </summary>
        public static List<CommandMatchResult> MatchCommands(Program program, List<Command> sources, float[] relativeZero)
        {
            return VirtualGoniometer.GetMeasuredCommands(program)
                .Select(target => MatchCommand(target, sources, relativeZero))
                .ToList();
        }

        public override string ToString()
        {
            return $"{TargetCommand} <- {BestSourceCommandCandidate}: {MatchRating}";
        }
    }
}
