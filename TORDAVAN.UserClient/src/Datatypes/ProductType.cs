/*
 * ProductType is an ApplicationEnum that lists eighteen option IDs as static ObjectIDs, from
 * Interior to Module, beside its class ID; instances add nothing beyond passing the parent to the
 * base constructor.
 */
using VELNENEX.Core;
using TORDAVAN.UserClient.Datatypes;
using Tools.General;

namespace TORDAVAN.UserClient.Datatypes
{
    public class ProductType : ApplicationEnum
    {
        /// <summary>
        /// Lacking the new modifier changes nothing at run time: like the new-marked _ClassID
        /// fields in the other types, it hides any same-named inherited static, so
        /// ProductType._ClassID yields this value.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID("ca9f893e-f447-472d-84f5-b2d9642d18d8");
        /// <summary>
        /// Each option ID is static readonly and created once at type initialization, so all code
        /// that names one sees the same object.
        /// </summary>
        public static readonly ObjectID Interior = new ObjectID("f926004e-3875-42dc-95d6-d6864881e4ed");
        public static readonly ObjectID Sources = new ObjectID("b66cca6c-0320-433c-adeb-fac1b00adb8a");
        public static readonly ObjectID AirportLight = new ObjectID("a8086d8d-5d9e-4dad-aa7f-3b444771e267");
        public static readonly ObjectID DaytimeRunningLight = new ObjectID("6c9c4ad9-2571-45a4-8f4d-5bc034916fda");
        public static readonly ObjectID FrontFogLamp = new ObjectID("672efa81-2609-415d-a457-0c76119e01ea");
        public static readonly ObjectID FrontLamp = new ObjectID("e87ce862-0102-4174-8e23-cc4409cc6483");
        public static readonly ObjectID Headlamp = new ObjectID("9a3f4ff9-73f8-4af1-b54a-bd32b933a442");
        public static readonly ObjectID Industries = new ObjectID("7dd21499-ab3a-4eb3-b2e0-2656d64dd61b");
        public static readonly ObjectID LicensePlateLamp = new ObjectID("1edbc51f-4f37-4d57-b7b5-e559fd40bd73");
        public static readonly ObjectID Prototype = new ObjectID("8b70deab-0607-4fc1-9696-56023d773985");
        public static readonly ObjectID RearLamp = new ObjectID("02b85213-d336-4acb-a2f4-9c9b55dbbac9");
        public static readonly ObjectID Reflector = new ObjectID("e4c00fe4-37c5-4b11-bb88-4159a168c230");
        public static readonly ObjectID Sidemarker = new ObjectID("425ac8ce-4cdc-4718-bfac-cb2637da8b2d");
        public static readonly ObjectID SignalLamp = new ObjectID("cd58eb52-bc39-41e7-b583-376c869480e0");
        public static readonly ObjectID SmallLamp = new ObjectID("2b551997-4502-4abf-b22d-d6acd350afad");
        public static readonly ObjectID TailLamp = new ObjectID("51de882c-7897-466b-b59f-16c5a96c8b3c");
        public static readonly ObjectID Exterior = new ObjectID("62b05ed9-6faa-40a2-b443-768d9f25d7ab");
        public static readonly ObjectID Module = new ObjectID("21425467-3891-49dc-af57-69897a00b338");
        // CONSTRUCTION
        public ProductType(IComplexProperty parent) : base(parent)
        {
        }
    }
}
