/*
 * Declares contracts for turning one command into another: the generic interface narrows the
 * untyped one to a source type S and target type T, both constrained to Command, and each offers
 * checking, converting and measuring with a float offset array. The interval interfaces let an
 * object report horizontal, vertical or combined area ranges.
 */
using System.Collections.Generic;

using TORDAVAN.UserClient.Commands;
using TORDAVAN.General;

namespace TORDAVAN.UserClient.VirtualGoniometer
{
    public interface IConvertCommand<S, T> : IConvertCommands
        where S : Command
        where T : Command
    {
        List<MatchMessage> CanConvert(S source, T target, float[] offset);

        bool Convert(S source, T target, float[] offset, Scope sourceScope, Scope targetScope);

        Result Measure(T target, float[] offset);
    };

    public interface IConvertCommands
    {
        List<MatchMessage> CanConvert(Commands.Command source, Commands.Command target, float[] offset);

        bool Convert(Commands.Command source, Commands.Command target, float[] offset, Scope sourceScope, Scope targetScope);

        Result Measure(Commands.Command target, float[] offset);
    }

    public interface IHaveVerticalInterval
    {
        Tools.Math.FloatInterval GetVerticalInterval();
    }

    public interface IHaveHorizontalInterval
    {
        Tools.Math.FloatInterval GetHorizontalInterval();
    }

    public interface IHaveAreaInterval : IHaveHorizontalInterval, IHaveVerticalInterval
    {
        /// <summary>
        /// Inherits both single-axis interfaces, so an implementer supplies each interval on its
        /// own and also as an array.
        /// </summary>
        Tools.Math.FloatInterval[] GetAreaInterval();
    }
}
