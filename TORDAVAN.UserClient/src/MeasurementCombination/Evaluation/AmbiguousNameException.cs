/*
 * Raised when source commands share a trimmed name, as RegulationTransferer checks; both the
 * message and Name carry that name.
 */
using System;

namespace TORDAVAN.UserClient.MeasurementCombination.Evaluation
{
    public class AmbiguousNameException : RegulationTransfererException
    {
        public AmbiguousNameException(String name)
            : base("The source measurement contains several commands with the following name: " + name, null)
        {
            Name = name;
        }

        public String Name { get; private set; }
    }
}
