/*
 * Declares the fixed ObjectIDs of the completion states and turns a state ID back into its
 * constant's name for text output. ToString rejects invalid IDs first, then compares with Equals
 * in declaration order, so the two fallbacks "csInvalid" and "csUnknown" keep an invalid ID apart
 * from a valid but unlisted one.
 */
using System;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Datatypes
{

    public class CompletionState : Singleton
    {
        #region constructor
        public CompletionState(IComplexProperty parent)
            : base(parent)
        {
        }
        #endregion

        #region public attributes

        /// <summary>
        /// Class identifier, kept separate from the state constants below.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID("7e4117e5-4711-e747-0027-000000000001");
        #endregion


        public static readonly ObjectID csIdle = new ObjectID("b95bc8b3-c8b2-4c90-a564-e73c7b39176a");
        public static readonly ObjectID csExecuting = new ObjectID("a597c99f-c5ef-48d9-b0fd-96763a25732d");
        public static readonly ObjectID csWaiting = new ObjectID("b760e0f5-f646-491e-a552-7b9e080a8563");
        public static readonly ObjectID csContinue = new ObjectID("80e8e19c-e845-4d30-a27c-61b370d88db8");
        public static readonly ObjectID csCompleted = new ObjectID("6bf2701d-5097-429c-b90b-c726c0b20a0f");
        public static readonly ObjectID csShutdown = new ObjectID("98a6eaf4-b92b-4713-9f58-b2b7066a83e7");
        public static readonly ObjectID csShowDialog = new ObjectID("5094a2d6-6d93-462c-9a19-3b9735dc958a");
        public static readonly ObjectID csMessage = new ObjectID("ba2d5238-9a9c-48a0-8b84-693808b40db5");
        public static readonly ObjectID csPrint = new ObjectID("4b9cff00-9d5c-479c-8961-0fd95a303206");

        #region methods for base access
        public override void _Initialize()
        {
            base._Initialize();
        }
        #endregion
        /// <summary>
        /// Static with an ObjectID parameter, so it overloads object.ToString rather than
        /// overriding it. The IsValid check runs first, so an invalid ID never reaches the Equals
        /// comparisons, and e.g. csWaiting returns "csWaiting".
        /// </summary>
        public static string ToString(ObjectID stateID)
        {
            if (!stateID.IsValid()) return "csInvalid";
            if (stateID.Equals(csIdle)) return "csIdle";
            if (stateID.Equals(csExecuting)) return "csExecuting";
            if (stateID.Equals(csWaiting)) return "csWaiting";
            if (stateID.Equals(csContinue)) return "csContinue";
            if (stateID.Equals(csCompleted)) return "csCompleted";
            if (stateID.Equals(csShutdown)) return "csShutdown";
            if (stateID.Equals(csShowDialog)) return "csShowDialog";
            if (stateID.Equals(csMessage)) return "csMessage";
            if (stateID.Equals(csPrint)) return "csPrint";
            return "csUnknown";
        }
    }
}
