/*
 * Product keeps product and lens details as string values on a VELNENEX.Core.Dictionary. Every
 * value follows one pattern: a public string property reads and writes the Value of an
 * IValueProperty<string>. That IValueProperty<string> comes from a virtual _prop_ accessor, which
 * fills a private _m_prop_ field through _CreateProperty, keyed by a fixed field GUID. No parsing,
 * trimming or validation happens here, so whatever text is written is what is stored. The
 * constructor only passes the parent on to the base.
 */
using log4net;
using VELNENEX.Core;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TORDAVAN.UserClient.Data
{
    /// <summary>
    /// Dictionary-based record of product and lens details, all kept as strings; each field GUID
    /// maps a value to its stored field, so a changed GUID leaves old data unread.
    /// </summary>
    public class Product : VELNENEX.Core.Dictionary
    {
        /// <summary>
        /// The string form and _ClassID below carry the same GUID text, so editing one without the
        /// other makes them disagree.
        /// </summary>
        public const string _ClassIDString = "4db015b2-f2c9-4d9e-b640-04f7aba8c7b7";
        /// <summary>
        /// The logger is named after the declaring type, found by reflection when the type is
        /// initialized.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("4db015b2-f2c9-4d9e-b640-04f7aba8c7b7");
        /// <summary>
        /// Brand name of the product.
        /// </summary>
        public static readonly Guid _fieldID_Brand = new Guid("390f8922-f07d-4a4e-a938-eeeb3ec727ae");

        /// <summary>
        /// Null until the first read of _prop_Brand or until something assigns it through the
        /// setter.
        /// </summary>
        private IValueProperty<string> _m_prop_Brand;
        /// <summary>
        /// Virtual, so a derived type can hand out a different property object for Brand.
        /// </summary>
        public virtual IValueProperty<string> _prop_Brand
        {
            get
            {
                // The field is passed by ref, so _CreateProperty fills it in place; later reads
                // skip creation because the field is no longer null.
                if (this._m_prop_Brand == null)
                    this._CreateProperty(Product._fieldID_Brand, ref this._m_prop_Brand);
                return this._m_prop_Brand;
            }
            // The setter stores the given object without calling _CreateProperty, and assigning
            // null makes the next read create a new property.
            set => this._m_prop_Brand = value;
        }
        /// <summary>
        /// Reading Brand goes through _prop_Brand, so a read on a fresh object still creates the
        /// backing property.
        /// </summary>
        public string Brand { get => this._prop_Brand.Value; set => this._prop_Brand.Value = value; }

        /// <summary>
        /// Free text naming what the product is part of.
        /// </summary>
        public static readonly Guid _fieldID_ComponentOf = new Guid("b52781e6-beac-49d1-ae4d-4ee0f5228b19");

        private IValueProperty<string> _m_prop_ComponentOf;
        public virtual IValueProperty<string> _prop_ComponentOf
        {
            get
            {
                // Same lazy pattern as Brand, keyed by _fieldID_ComponentOf, so the two fields
                // never share a property.
                if (this._m_prop_ComponentOf == null)
                    this._CreateProperty(Product._fieldID_ComponentOf, ref this._m_prop_ComponentOf);
                return this._m_prop_ComponentOf;
            }
            set => this._m_prop_ComponentOf = value;
        }

        /// <summary>
        /// All of these accessors create their backing property the first time they are read.
        /// </summary>
        public string ComponentOf { get => this._prop_ComponentOf.Value; set => this._prop_ComponentOf.Value = value; }

        /// <summary>
        /// Key for the order number; like the other fields, it is stored as plain text.
        /// </summary>
        public static readonly Guid _fieldID_OrderNo = new Guid("09d1c735-fc68-4712-a52a-fb7f171ec37c");

        private IValueProperty<string> _m_prop_OrderNo;
        public virtual IValueProperty<string> _prop_OrderNo
        {
            get
            {
                if (this._m_prop_OrderNo == null)
                    this._CreateProperty(Product._fieldID_OrderNo, ref this._m_prop_OrderNo);
                return this._m_prop_OrderNo;
            }
            set => this._m_prop_OrderNo = value;
        }

        /// <summary>
        /// Order numbers are kept as strings, so formatting such as separators survives unchanged.
        /// </summary>
        public string OrderNo { get => this._prop_OrderNo.Value; set => this._prop_OrderNo.Value = value; }

        /// <summary>
        /// The lens number is held as text, so leading zeros and letters are kept.
        /// </summary>
        public static readonly Guid _fieldID_LensNo = new Guid("11447f43-83a4-4b40-a14a-b71f13b14c22");

        private IValueProperty<string> _m_prop_LensNo;
        public virtual IValueProperty<string> _prop_LensNo
        {
            get
            {
                if (this._m_prop_LensNo == null)
                    this._CreateProperty(Product._fieldID_LensNo, ref this._m_prop_LensNo);
                return this._m_prop_LensNo;
            }
            set => this._m_prop_LensNo = value;
        }

        /// <summary>
        /// LensNo and SerialNo are both separate text fields; nothing here links or compares them.
        /// </summary>
        public string LensNo { get => this._prop_LensNo.Value; set => this._prop_LensNo.Value = value; }

        /// <summary>
        /// Approval text stored as entered, without validation.
        /// </summary>
        public static readonly Guid _fieldID_Approval = new Guid("7dca9688-4218-4edb-ad23-b35a292a6a50");

        private IValueProperty<string> _m_prop_Approval;
        public virtual IValueProperty<string> _prop_Approval
        {
            get
            {
                if (this._m_prop_Approval == null)
                    this._CreateProperty(Product._fieldID_Approval, ref this._m_prop_Approval);
                return this._m_prop_Approval;
            }
            set => this._m_prop_Approval = value;
        }

        /// <summary>
        /// Approval is written straight through to the property, so an empty or null string is
        /// stored as given.
        /// </summary>
        public string Approval { get => this._prop_Approval.Value; set => this._prop_Approval.Value = value; }

        /// <summary>
        /// Aperture is stored as text, not as a number, so no unit or range is enforced.
        /// </summary>
        public static readonly Guid _fieldID_Aperture = new Guid("5d80a57c-87c3-449e-abaa-1f4d97d1603a");

        private IValueProperty<string> _m_prop_Aperture;
        public virtual IValueProperty<string> _prop_Aperture
        {
            get
            {
                if (this._m_prop_Aperture == null)
                    this._CreateProperty(Product._fieldID_Aperture, ref this._m_prop_Aperture);
                return this._m_prop_Aperture;
            }
            set => this._m_prop_Aperture = value;
        }

        /// <summary>
        /// Callers that need a numeric aperture must parse this text themselves.
        /// </summary>
        public string Aperture { get => this._prop_Aperture.Value; set => this._prop_Aperture.Value = value; }

        /// <summary>
        /// Key for the free-text comment field.
        /// </summary>
        public static readonly Guid _fieldID_Comment = new Guid("dc60e6e6-f7a5-49ea-b4ba-9edfc6b40d23");

        private IValueProperty<string> _m_prop_Comment;
        public virtual IValueProperty<string> _prop_Comment
        {
            get
            {
                if (this._m_prop_Comment == null)
                    this._CreateProperty(Product._fieldID_Comment, ref this._m_prop_Comment);
                return this._m_prop_Comment;
            }
            set => this._m_prop_Comment = value;
        }

        /// <summary>
        /// Comment has no length limit here and passes straight through to its property.
        /// </summary>
        public string Comment { get => this._prop_Comment.Value; set => this._prop_Comment.Value = value; }

        public static readonly Guid _fieldID_SerialNo = new Guid("a133a060-2e87-4acf-a92d-5bcddc1b100b");

        private IValueProperty<string> _m_prop_SerialNo;
        public virtual IValueProperty<string> _prop_SerialNo
        {
            get
            {
                // Created lazily like the others, keyed by _fieldID_SerialNo.
                if (this._m_prop_SerialNo == null)
                    this._CreateProperty(Product._fieldID_SerialNo, ref this._m_prop_SerialNo);
                return this._m_prop_SerialNo;
            }
            set => this._m_prop_SerialNo = value;
        }

        /// <summary>
        /// The serial number is a string, which allows non-numeric serials.
        /// </summary>
        public string SerialNo { get => this._prop_SerialNo.Value; set => this._prop_SerialNo.Value = value; }

        /// <summary>
        /// Free text of conditions of use shown with the product.
        /// </summary>
        public static readonly Guid _fieldID_SpecificConditionsForUse = new Guid("b8cd4f45-0858-4fca-9342-4d5578b7e5ed");

        private IValueProperty<string> _m_prop_SpecificConditionsForUse;
        public virtual IValueProperty<string> _prop_SpecificConditionsForUse
        {
            get
            {
                if (this._m_prop_SpecificConditionsForUse == null)
                    this._CreateProperty(Product._fieldID_SpecificConditionsForUse, ref this._m_prop_SpecificConditionsForUse);
                return this._m_prop_SpecificConditionsForUse;
            }
            set => this._m_prop_SpecificConditionsForUse = value;
        }

        /// <summary>
        /// Like the other accessors, both reads and writes go through
        /// _prop_SpecificConditionsForUse.
        /// </summary>
        public string SpecificConditionsForUse { get => this._prop_SpecificConditionsForUse.Value; set => this._prop_SpecificConditionsForUse.Value = value; }


        /// <summary>
        /// No properties are created at construction; each one appears only when its accessor is
        /// first used.
        /// </summary>
        public Product(VELNENEX.Core.IComplexProperty parent)
          : base(parent)
        {
        }
    }
}
