/*
 * Extends Position with three persisted floats, TX, TY and TZ, each a lazily created framework
 * property keyed by its field GUID. Copy and Clear run the base logic first and then set the three
 * T values. The comparison helpers test TX, TY and TZ and the inherited CH and GV against targets
 * through FloatComparer.AreSimilar, and IsNullPosition is built on both of them.
 */
using System;

using System.Windows;

using VELNENEX.Core;
using VELNENEX.Core.Types;
using static VELNENEX.Core.Types.Blob;

using ELVIFEN.Tools.Math;
using Tools.Math;


namespace TORDAVAN.UserClient.Data
{
    public class MovingTable : Position
    {
        public static readonly ObjectID _ClassID = new ObjectID("e0247f69-38a3-4625-ae7a-faab92fdaee7");

        public static readonly Guid _fieldID_TX = new Guid("879980b9-898f-40a9-984e-a77bbbf2d8c0"); //!< field id is key to metadata
        private IValueProperty<float> _m_prop_TX;
        public virtual IValueProperty<float> _prop_TX
        {
            get
            {
                // The first access creates the TX property through _CreateProperty and caches it
                // in the backing field.
                if (null == _m_prop_TX)
                    _CreateProperty(_fieldID_TX, ref _m_prop_TX);
                return _m_prop_TX;
            }
            set
            {
                _m_prop_TX = value;
            }
        }
        public float	TX
        { 
            get { return( this._prop_TX.Value );}
            set { this._prop_TX.Value = value;}
        }


        public static readonly Guid _fieldID_TY = new Guid("1851d435-db59-4ab5-a592-55d718cbd490"); //!< field id is key to metadata
        private IValueProperty<float> _m_prop_TY;
        public virtual IValueProperty<float> _prop_TY
        {
            get
            {
                if (null == _m_prop_TY)
                    _CreateProperty(_fieldID_TY, ref _m_prop_TY);
                return _m_prop_TY;
            }
            set
            {
                _m_prop_TY = value;
            }
        }
        public float	TY
        { 
            get { return( this._prop_TY.Value );}
            set { this._prop_TY.Value = value;}
        }


        public static readonly Guid _fieldID_TZ = new Guid("6940b4a8-3dce-4fbc-b20b-208190b2ffc6"); //!< field id is key to metadata
        private IValueProperty<float> _m_prop_TZ;
        public virtual IValueProperty<float> _prop_TZ
        {
            get
            {
                if (null == _m_prop_TZ)
                    _CreateProperty(_fieldID_TZ, ref _m_prop_TZ);
                return _m_prop_TZ;
            }
            set
            {
                _m_prop_TZ = value;
            }
        }
        public float	TZ
        { 
            get { return( this._prop_TZ.Value );}
            set { this._prop_TZ.Value = value;}
        }	
    

		#region Constructor
		
        public MovingTable(VELNENEX.Core.IComplexProperty parent) : base(parent) { }

		#endregion
		#region Methods
        override public void Copy(Position pos)
        {
            // The base copies its own fields first; a source that is not a MovingTable leaves TX,
            // TY and TZ at zero instead of keeping their old values.
            base.Copy(pos);
            MovingTable m = pos as MovingTable;
            if (m != null)
            {
                this.TX = m.TX;
                this.TY = m.TY;
                this.TZ = m.TZ;
            }
            else
            {
                this.TX = 0.0f;
                this.TY = 0.0f;
                this.TZ = 0.0f;
            }
        }

        public override void Clear()
        {
            // Clears the base fields, then zeroes the three T values so no earlier table position
            // survives.
            base.Clear();
            this.TX = 0.0f;
            this.TY = 0.0f;
            this.TZ = 0.0f;
        }

        public bool EqualsXYZ(float x, float y, float z)
        {
            // Each axis must pass FloatComparer.AreSimilar with the fixed argument 0.049751244f,
            // and all three must pass for a true result; the H/V check uses a value ten times
            // smaller.
            return(FloatComparer.AreSimilar(TX, x, 0.049751244f) && FloatComparer.AreSimilar(TY, y, 0.049751244f) && FloatComparer.AreSimilar(TZ, z, 0.049751244f));
        }
        public bool EqualsHV(float h, float v)
        {
            return (FloatComparer.AreSimilar(CH, h, 0.0049751243f) && FloatComparer.AreSimilar(GV, v, 0.0049751243f));
        }
        public bool IsNullPosition()
        {
            // The null position has TZ at 100, not 0: TX=0, TY=0, TZ=100 with CH=0 and GV=0
            // returns true, while the same values with TZ=0 return false.
            return (EqualsXYZ(0.0f, 0.0f, 100.0f) && EqualsHV(0.0f, 0.0f));
        }
	    #endregion
    }

}
