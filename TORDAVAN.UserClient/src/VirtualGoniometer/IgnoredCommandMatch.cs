/*
 * Match built with null base arguments; MatchRating reads Ignored only through this type, since it
 * hides the base member.
 */
using TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.VirtualGoniometer
{
    public class IgnoredCommandMatch : CommandMatchResult
    {
        public new MatchRatings MatchRating => MatchRatings.Ignored;
        public IgnoredCommandMatch() : base(null,null,null) { }
    }
}
