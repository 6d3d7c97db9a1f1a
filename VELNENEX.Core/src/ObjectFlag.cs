using System;

namespace VELNENEX.Core
{
    /// <summary>
    /// Identifies object flags by ID. Entries equal to Frozen in an object's ObjectFlags container
    /// mark that object as frozen.
    /// </summary>
    public class ObjectFlag : Object
    {
        /// <summary>
        /// This must stay identical to the string passed to _ClassID, because expression attributes
        /// need a compile-time constant.
        /// </summary>
        public const string _ClassIDString = "29803B1C-EA00-4C2D-B58B-DC5891656C31";	// HACK-expr. This is the only way how to use const in expressions attribute.

        public ObjectFlag(IComplexProperty parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Identfitikuje typ tohoto objektu na stroji.
        /// Je to safeGuid z identRecordu modelu tohoto typu:\r\n                &lt;Record&gt;\r\n                  &lt;Name&gt;ObjectFlag&lt;/Name&gt;\r\n                  &lt;Comment&gt;Formulový editor&lt;/Comment&gt;\r\n                  &lt;Guid&gt;{5aff4226-77dd-4f0e-818a-c33865d49137}&lt;FT&gt;_56A8C85A_382E_4BC6_B60B_D5E1D0562FBD&lt;/FT&gt;&lt;/Guid&gt;\r\n                  &lt;ClassID&gt;{29803b1c-ea00-4c2d-b58b-dc5891656c31}&lt;FT&gt;_28BFFF64_42FE_4C29_8048_03F1FC41B528&lt;/FT&gt;&lt;/ClassID&gt;\r\n                  &lt;Version&gt;{*}&lt;FT&gt;_A771A6F3_F0B9_477F_B96C_ADA1AD51D65B&lt;/FT&gt;&lt;/Version&gt;\r\n                  &lt;ContainerType&gt;{c3e6e4fa-bad9-4653-aa4f-e02a70ceb3a0}&lt;FT&gt;_80A31761_8417_4A72_B641_2E5E4FF561E7&lt;/FT&gt;&lt;/ContainerType&gt;\r\n                &lt;/Record&gt;
        /// </summary>
        public new static readonly ObjectID _ClassID = new ObjectID("29803B1C-EA00-4C2D-B58B-DC5891656C31");

        /// <summary>
        /// Identifikuje typ containeru tohoto objektu na stroji.
        /// Je to safeGuid z identRecordu modelu tohoto typu:\r\n                &lt;Record&gt;\r\n                  &lt;Name&gt;ObjectFlag&lt;/Name&gt;\r\n                  &lt;Comment&gt;Formulový editor&lt;/Comment&gt;\r\n                  &lt;Guid&gt;{5aff4226-77dd-4f0e-818a-c33865d49137}&lt;FT&gt;_56A8C85A_382E_4BC6_B60B_D5E1D0562FBD&lt;/FT&gt;&lt;/Guid&gt;\r\n                  &lt;ClassID&gt;{29803b1c-ea00-4c2d-b58b-dc5891656c31}&lt;FT&gt;_28BFFF64_42FE_4C29_8048_03F1FC41B528&lt;/FT&gt;&lt;/ClassID&gt;\r\n                  &lt;Version&gt;{*}&lt;FT&gt;_A771A6F3_F0B9_477F_B96C_ADA1AD51D65B&lt;/FT&gt;&lt;/Version&gt;\r\n                  &lt;ContainerType&gt;{c3e6e4fa-bad9-4653-aa4f-e02a70ceb3a0}&lt;FT&gt;_80A31761_8417_4A72_B641_2E5E4FF561E7&lt;/FT&gt;&lt;/ContainerType&gt;\r\n                &lt;/Record&gt;
        /// </summary>
        public new static readonly ObjectID _ContainerTypeID = new ObjectID("C3E6E4FA-BAD9-4653-AA4F-E02A70CEB3A0");

        #region Dědičné members

        #region Objektové field

        /// <summary>
        /// Modul objekty zmrazeny.
        /// </summary>
        public static readonly ObjectID Frozen = new ObjectID("5E9301B7-3D76-4EE9-B2D8-613E972DBE52");

        #endregion Objektové field

        #endregion Dědičné members
    }
}
