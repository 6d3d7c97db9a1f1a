namespace TORDAVAN.UserClient.Commands
{
    using System;

    using VELNENEX.Core;

    /// <summary>
    /// Point measurement on a licence plate. Besides the goniometer position (H, V) of the point it
    /// holds the point's place on the plate, Y (horizontal) and Z (vertical) in millimetres. The
    /// evaluations over the points of one list (GradientOnLicensePlate, LuminanceUniformity) use
    /// Y and Z as the distance between the points and maxResult as the point's luminance.
    /// </summary>
    public class PointOnLicensePlate : Point
    {
        public const string _ClassIDString = "b3c81f5e-6d2a-4e97-8a14-7f0e2c9d5b01";
        public static new readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public static readonly Guid _fieldID_Y = new Guid("b3c81f5e-6d2a-4e97-8a14-7f0e2c9d5c01");
        public static readonly Guid _fieldID_Z = new Guid("b3c81f5e-6d2a-4e97-8a14-7f0e2c9d5c02");

        private IValueProperty<float> _m_prop_Y;
        private IValueProperty<float> _m_prop_Z;

        public PointOnLicensePlate(IComplexProperty parent) : base(parent) { }

        public virtual IValueProperty<float> _prop_Y
        {
            get
            {
                if (_m_prop_Y == null)
                    _CreateProperty(_fieldID_Y, ref _m_prop_Y);
                return _m_prop_Y;
            }
            set { _m_prop_Y = value; }
        }

        /// <summary>
        /// Horizontal place of the point on the plate in mm.
        /// </summary>
        public float Y
        {
            get { return _prop_Y.Value; }
            set { _prop_Y.Value = value; }
        }

        public virtual IValueProperty<float> _prop_Z
        {
            get
            {
                if (_m_prop_Z == null)
                    _CreateProperty(_fieldID_Z, ref _m_prop_Z);
                return _m_prop_Z;
            }
            set { _m_prop_Z = value; }
        }

        /// <summary>
        /// Vertical place of the point on the plate in mm.
        /// </summary>
        public float Z
        {
            get { return _prop_Z.Value; }
            set { _prop_Z.Value = value; }
        }
    }
}
