/*
 * Stores one integer, DeviceSetting, through a lazily created value property, and lists nine
 * oversampling modes as fixed ObjectIDs in the nested OversamplingMode class. This code does not
 * map a mode ID to a DeviceSetting value or the reverse.
 */
using VELNENEX.Core;
using System;

namespace TORDAVAN.UserClient.Datatypes
{
    public class FlickerOversampling : Singleton
    {
        public const string _ClassIDString = "5776714b-4677-451e-81c6-05d455a39149";

        public FlickerOversampling(IComplexProperty parent) : base(parent)
        {
        }

        private IValueProperty<int> _m_prop_DeviceSetting;
        /// <summary>
        /// The first read calls _CreateProperty with _fieldID_DeviceSetting and the backing field
        /// by ref. After that the stored instance is returned, and the setter can swap it out.
        /// </summary>
        public virtual IValueProperty<int> _prop_DeviceSetting
        {
            get
            {
                if(_m_prop_DeviceSetting == null)
                {
                    _CreateProperty(_fieldID_DeviceSetting, ref _m_prop_DeviceSetting);
                }
                return _m_prop_DeviceSetting;
            }
            set
            {
                _m_prop_DeviceSetting = value;
            }
        }
        /// <summary>
        /// Delegates to _prop_DeviceSetting.Value, so the first get or set also triggers creation
        /// of the property.
        /// </summary>
        public int DeviceSetting
        {
            get
            {
                return _prop_DeviceSetting.Value;
            }
            set
            {
                _prop_DeviceSetting.Value = value;
            }
        }

        public static readonly ObjectID _ClassID = new ObjectID("5776714b-4677-451e-81c6-05d455a39149");

        public static readonly Guid _fieldID_DeviceSetting = new Guid("199da294-36b7-4d56-b899-ee039badae73");

        /// <summary>
        /// Nine modes: NoOversampling, then factors doubling from 2x to 256x. Each mode is a
        /// separate ObjectID, so storing or comparing a mode means using these IDs, not the numeric
        /// factor.
        /// </summary>
        public static class OversamplingMode
        {
            public static readonly ObjectID NoOversampling = new ObjectID("22919346-4ca2-4b48-98c2-dd72ddcccbaf");
            public static readonly ObjectID Oversampling2x = new ObjectID("a3ab3cd6-9a63-49fa-96e8-85e52771d510");
            public static readonly ObjectID Oversampling4x = new ObjectID("47373d3c-bfd6-4590-a857-b3a34b3daf2d");
            public static readonly ObjectID Oversampling8x = new ObjectID("f94f98fd-249b-4cc6-9241-59ce9d1af381");
            public static readonly ObjectID Oversampling16x = new ObjectID("58de0d92-4e3d-41eb-80b3-e377a737943e");
            public static readonly ObjectID Oversampling32x = new ObjectID("d3beaa53-78f6-4486-a3a3-89cab647e3da");
            public static readonly ObjectID Oversampling64x = new ObjectID("4ff48bf1-de2b-4aa4-a1c1-968e2eed3ea9");
            public static readonly ObjectID Oversampling128x = new ObjectID("6872ddb0-3a5c-4ac9-8589-dc0472e59497");
            public static readonly ObjectID Oversampling256x = new ObjectID("34b56bbb-3c69-4511-8ff4-dacff93cde11");
        }
    }
}
