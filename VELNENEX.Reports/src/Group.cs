/*
 * Holds the layout settings of one report group as repository-backed properties: visibility and
 * six placement values held as expressions, frame, colour and font settings, a target Excel cell
 * with its format, a field Guid and the list of element IDs. Every setting follows one pattern. A
 * static Guid names the field, a private field caches the property object, and a virtual _prop_
 * accessor creates that object on first use through _CreateProperty. A plain property then reads
 * or writes its Value. The constructor builds none of these objects, so a setting that is never
 * touched never creates one. Report derives from this class and adds its Summary field the same
 * way.
 */
using System;
using VELNENEX.Core;

namespace VELNENEX.Reports
{
    /// <summary>
    /// Report view group: a framed area whose position and look are expressions and whose Elements are the objects it shows.
    /// </summary>
    public class Group : VELNENEX.Core.Object
    {
        /// <summary>
        /// Report declares its own _ClassIDString and hides _ClassID with new, so which ID is read
        /// depends on whether the code names Group or Report.
        /// </summary>
        public const string _ClassIDString = "9d04c323-903b-4f8a-984d-a9f892f40511";
        /// <summary>
        /// Built from the constant above once, when the type is initialized.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        /// <summary>
        /// Only hands parent to the base object; the property objects are created later by their
        /// accessors, not here.
        /// </summary>
        public Group(IComplexProperty parent) : base(parent)
        {
        }

        /// <summary>
        /// The Guid passed to _CreateProperty for the Visible field; each accessor below passes its
        /// own _fieldID_ value in the same way.
        /// </summary>
        public static readonly Guid _fieldID_Visible = new Guid("87a63d23-65bd-4713-98ad-e1bb5f419f42");
        /// <summary>
        /// Cache of the property object; it stays null until the first read of _prop_Visible or
        /// until the setter assigns one.
        /// </summary>
        private IValueProperty<VELNENEX.Core.Expression.ExpressionValue<bool>> _m_prop_Visible;
        /// <summary>
        /// Virtual, so a subclass can supply a different property object; the same accessor shape
        /// repeats for every field of the class.
        /// </summary>
        public virtual IValueProperty<VELNENEX.Core.Expression.ExpressionValue<bool>> _prop_Visible
        {
            get
            {
                // Passes the cache by ref so _CreateProperty can fill it; once the field is
                // non-null, later reads skip this call and reuse the cached object.
                if (_m_prop_Visible == null)
                    _CreateProperty(_fieldID_Visible, ref _m_prop_Visible);
                // Returns whatever the field holds after the lazy creation step.
                return _m_prop_Visible;
            }
            // Replaces the property object itself rather than its value; the next read or write of
            // Visible goes to the new object.
            set { _m_prop_Visible = value; }
        }
        /// <summary>
        /// Held as ExpressionValue&lt;bool&gt;, so visibility is stored as an expression rather
        /// than a fixed flag; its evaluation happens in the code that reads it.
        /// </summary>
        public VELNENEX.Core.Expression.ExpressionValue<bool> Visible
        {
            // Reading goes through _prop_Visible, so the first read also creates the property
            // object.
            get { return _prop_Visible.Value; }
            set { _prop_Visible.Value = value; }
        }

        /// <summary>
        /// Left, Width and Right, and Top, Height and Bottom below, are stored as six separate
        /// fields; this class does not reconcile one value with another.
        /// </summary>
        public static readonly Guid _fieldID_Left = new Guid("20a59dbf-18a3-4174-820f-b3af0dda00dc");
        private IValueProperty<VELNENEX.Core.Expression.ExpressionValue<float>> _m_prop_Left;
        public virtual IValueProperty<VELNENEX.Core.Expression.ExpressionValue<float>> _prop_Left
        {
            get
            {
                if (_m_prop_Left == null)
                    _CreateProperty(_fieldID_Left, ref _m_prop_Left);
                return _m_prop_Left;
            }
            set { _m_prop_Left = value; }
        }
        /// <summary>
        /// A float expression; this class sets no unit or range for it.
        /// </summary>
        public VELNENEX.Core.Expression.ExpressionValue<float> Left
        {
            get { return _prop_Left.Value; }
            set { _prop_Left.Value = value; }
        }

        public static readonly Guid _fieldID_Width = new Guid("080e7d2c-5357-416d-bd07-848dc2934e1c");
        private IValueProperty<VELNENEX.Core.Expression.ExpressionValue<float>> _m_prop_Width;
        public virtual IValueProperty<VELNENEX.Core.Expression.ExpressionValue<float>> _prop_Width
        {
            get
            {
                if (_m_prop_Width == null)
                    _CreateProperty(_fieldID_Width, ref _m_prop_Width);
                return _m_prop_Width;
            }
            set { _m_prop_Width = value; }
        }
        public VELNENEX.Core.Expression.ExpressionValue<float> Width
        {
            get { return _prop_Width.Value; }
            set { _prop_Width.Value = value; }
        }

        /// <summary>
        /// Right is stored as given, alongside Left and Width, with no check against them.
        /// </summary>
        public static readonly Guid _fieldID_Right = new Guid("bb4d4867-b55e-4107-87ff-335603c962b9");
        private IValueProperty<VELNENEX.Core.Expression.ExpressionValue<float>> _m_prop_Right;
        public virtual IValueProperty<VELNENEX.Core.Expression.ExpressionValue<float>> _prop_Right
        {
            get
            {
                if (_m_prop_Right == null)
                    _CreateProperty(_fieldID_Right, ref _m_prop_Right);
                return _m_prop_Right;
            }
            set { _m_prop_Right = value; }
        }
        public VELNENEX.Core.Expression.ExpressionValue<float> Right
        {
            get { return _prop_Right.Value; }
            set { _prop_Right.Value = value; }
        }

        /// <summary>
        /// Vertical counterpart of Left, built on the same lazy pattern.
        /// </summary>
        public static readonly Guid _fieldID_Top = new Guid("060d29b5-fff6-4d26-8c6f-7fdf6f7eb0f3");
        private IValueProperty<VELNENEX.Core.Expression.ExpressionValue<float>> _m_prop_Top;
        public virtual IValueProperty<VELNENEX.Core.Expression.ExpressionValue<float>> _prop_Top
        {
            get
            {
                if (_m_prop_Top == null)
                    _CreateProperty(_fieldID_Top, ref _m_prop_Top);
                return _m_prop_Top;
            }
            set { _m_prop_Top = value; }
        }
        public VELNENEX.Core.Expression.ExpressionValue<float> Top
        {
            get { return _prop_Top.Value; }
            set { _prop_Top.Value = value; }
        }

        /// <summary>
        /// Stored independently of Top and Bottom.
        /// </summary>
        public static readonly Guid _fieldID_Height = new Guid("9ec5970f-66b2-4683-add2-096416e8c501");
        private IValueProperty<VELNENEX.Core.Expression.ExpressionValue<float>> _m_prop_Height;
        public virtual IValueProperty<VELNENEX.Core.Expression.ExpressionValue<float>> _prop_Height
        {
            get
            {
                if (_m_prop_Height == null)
                    _CreateProperty(_fieldID_Height, ref _m_prop_Height);
                return _m_prop_Height;
            }
            set { _m_prop_Height = value; }
        }
        public VELNENEX.Core.Expression.ExpressionValue<float> Height
        {
            get { return _prop_Height.Value; }
            set { _prop_Height.Value = value; }
        }

        /// <summary>
        /// Last of the six placement values; like the others, an expression of float.
        /// </summary>
        public static readonly Guid _fieldID_Bottom = new Guid("f28268a7-308b-47c1-b24b-ab21179e811f");
        private IValueProperty<VELNENEX.Core.Expression.ExpressionValue<float>> _m_prop_Bottom;
        public virtual IValueProperty<VELNENEX.Core.Expression.ExpressionValue<float>> _prop_Bottom
        {
            get
            {
                if (_m_prop_Bottom == null)
                    _CreateProperty(_fieldID_Bottom, ref _m_prop_Bottom);
                return _m_prop_Bottom;
            }
            set { _m_prop_Bottom = value; }
        }
        public VELNENEX.Core.Expression.ExpressionValue<float> Bottom
        {
            get { return _prop_Bottom.Value; }
            set { _prop_Bottom.Value = value; }
        }

        /// <summary>
        /// Holds an ObjectID reference to a menu object, not the menu object itself.
        /// </summary>
        public static readonly Guid _fieldID_ContextMenuStrip = new Guid("a52d9c37-7e42-4992-a2de-b2df72ec572d");
        private IValueProperty<ObjectID> _m_prop_ContextMenuStrip;
        public virtual IValueProperty<ObjectID> _prop_ContextMenuStrip
        {
            get
            {
                if (_m_prop_ContextMenuStrip == null)
                    _CreateProperty(_fieldID_ContextMenuStrip, ref _m_prop_ContextMenuStrip);
                return _m_prop_ContextMenuStrip;
            }
            set { _m_prop_ContextMenuStrip = value; }
        }
        public ObjectID ContextMenuStrip
        {
            get { return _prop_ContextMenuStrip.Value; }
            set { _prop_ContextMenuStrip.Value = value; }
        }

        /// <summary>
        /// Frame width is an expression like the placement values, while the frame colour below is
        /// a fixed Color.
        /// </summary>
        public static readonly Guid _fieldID_FrameLineWidth = new Guid("1c30e979-d35c-4002-abac-757e60263323");
        private IValueProperty<VELNENEX.Core.Expression.ExpressionValue<float>> _m_prop_FrameLineWidth;
        public virtual IValueProperty<VELNENEX.Core.Expression.ExpressionValue<float>> _prop_FrameLineWidth
        {
            get
            {
                if (_m_prop_FrameLineWidth == null)
                    _CreateProperty(_fieldID_FrameLineWidth, ref _m_prop_FrameLineWidth);
                return _m_prop_FrameLineWidth;
            }
            set { _m_prop_FrameLineWidth = value; }
        }
        public VELNENEX.Core.Expression.ExpressionValue<float> FrameLineWidth
        {
            get { return _prop_FrameLineWidth.Value; }
            set { _prop_FrameLineWidth.Value = value; }
        }

        /// <summary>
        /// The colour fields hold plain System.Drawing.Color values rather than expressions, so
        /// they do not vary with report data the way the layout values can.
        /// </summary>
        public static readonly Guid _fieldID_FrameLineColor = new Guid("accc968b-65f4-4d9b-8f1c-ad54d7ba54db");
        private IValueProperty<System.Drawing.Color> _m_prop_FrameLineColor;
        public virtual IValueProperty<System.Drawing.Color> _prop_FrameLineColor
        {
            get
            {
                if (_m_prop_FrameLineColor == null)
                    _CreateProperty(_fieldID_FrameLineColor, ref _m_prop_FrameLineColor);
                return _m_prop_FrameLineColor;
            }
            set { _m_prop_FrameLineColor = value; }
        }
        public System.Drawing.Color FrameLineColor
        {
            get { return _prop_FrameLineColor.Value; }
            set { _prop_FrameLineColor.Value = value; }
        }

        public static readonly Guid _fieldID_BackgroundColor = new Guid("581be5ec-ad79-4cea-b705-45f50460dc05");
        private IValueProperty<System.Drawing.Color> _m_prop_BackgroundColor;
        public virtual IValueProperty<System.Drawing.Color> _prop_BackgroundColor
        {
            get
            {
                if (_m_prop_BackgroundColor == null)
                    _CreateProperty(_fieldID_BackgroundColor, ref _m_prop_BackgroundColor);
                return _m_prop_BackgroundColor;
            }
            set { _m_prop_BackgroundColor = value; }
        }
        public System.Drawing.Color BackgroundColor
        {
            get { return _prop_BackgroundColor.Value; }
            set { _prop_BackgroundColor.Value = value; }
        }

        /// <summary>
        /// Third colour field, following the same pattern as FrameLineColor and BackgroundColor.
        /// </summary>
        public static readonly Guid _fieldID_ForegroundColor = new Guid("fea8a73c-bca5-47b2-a10e-a79385c4d949");
        private IValueProperty<System.Drawing.Color> _m_prop_ForegroundColor;
        public virtual IValueProperty<System.Drawing.Color> _prop_ForegroundColor
        {
            get
            {
                if (_m_prop_ForegroundColor == null)
                    _CreateProperty(_fieldID_ForegroundColor, ref _m_prop_ForegroundColor);
                return _m_prop_ForegroundColor;
            }
            set { _m_prop_ForegroundColor = value; }
        }
        public System.Drawing.Color ForegroundColor
        {
            get { return _prop_ForegroundColor.Value; }
            set { _prop_ForegroundColor.Value = value; }
        }

        /// <summary>
        /// Font is an ObjectID reference to a stored object, whereas FontSize is a separate float
        /// expression.
        /// </summary>
        public static readonly Guid _fieldID_Font = new Guid("4913c8e0-3a7a-4cf8-af36-f3f3ce946ea7");
        private IValueProperty<ObjectID> _m_prop_Font;
        public virtual IValueProperty<ObjectID> _prop_Font
        {
            get
            {
                if (_m_prop_Font == null)
                    _CreateProperty(_fieldID_Font, ref _m_prop_Font);
                return _m_prop_Font;
            }
            set { _m_prop_Font = value; }
        }
        public ObjectID Font
        {
            get { return _prop_Font.Value; }
            set { _prop_Font.Value = value; }
        }

        /// <summary>
        /// Kept apart from Font, so the size can be an expression while the font reference stays
        /// fixed.
        /// </summary>
        public static readonly Guid _fieldID_FontSize = new Guid("78043dc6-e269-4e71-b8dc-727f0ec71366");
        private IValueProperty<VELNENEX.Core.Expression.ExpressionValue<float>> _m_prop_FontSize;
        public virtual IValueProperty<VELNENEX.Core.Expression.ExpressionValue<float>> _prop_FontSize
        {
            get
            {
                if (_m_prop_FontSize == null)
                    _CreateProperty(_fieldID_FontSize, ref _m_prop_FontSize);
                return _m_prop_FontSize;
            }
            set { _m_prop_FontSize = value; }
        }
        public VELNENEX.Core.Expression.ExpressionValue<float> FontSize
        {
            get { return _prop_FontSize.Value; }
            set { _prop_FontSize.Value = value; }
        }

        /// <summary>
        /// The Excel position is a plain int, not an expression, so the target cell stays fixed for
        /// the group.
        /// </summary>
        public static readonly Guid _fieldID_ExcelColumn = new Guid("904c608b-f9f1-459a-977a-30b2d8e00965");
        private IValueProperty<int> _m_prop_ExcelColumn;
        public virtual IValueProperty<int> _prop_ExcelColumn
        {
            get
            {
                if (_m_prop_ExcelColumn == null)
                    _CreateProperty(_fieldID_ExcelColumn, ref _m_prop_ExcelColumn);
                return _m_prop_ExcelColumn;
            }
            set { _m_prop_ExcelColumn = value; }
        }
        public int ExcelColumn
        {
            get { return _prop_ExcelColumn.Value; }
            set { _prop_ExcelColumn.Value = value; }
        }

        /// <summary>
        /// Paired with ExcelColumn to name the target cell; the two are stored independently.
        /// </summary>
        public static readonly Guid _fieldID_ExcelRow = new Guid("8c27bc68-36ec-4406-9bfb-9f9944367635");
        private IValueProperty<int> _m_prop_ExcelRow;
        public virtual IValueProperty<int> _prop_ExcelRow
        {
            get
            {
                if (_m_prop_ExcelRow == null)
                    _CreateProperty(_fieldID_ExcelRow, ref _m_prop_ExcelRow);
                return _m_prop_ExcelRow;
            }
            set { _m_prop_ExcelRow = value; }
        }
        public int ExcelRow
        {
            get { return _prop_ExcelRow.Value; }
            set { _prop_ExcelRow.Value = value; }
        }

        /// <summary>
        /// A format string stored as given; this class does not check it.
        /// </summary>
        public static readonly Guid _fieldID_CellFormat = new Guid("6bce9246-92c1-48e1-9c7a-7d4be528fa5e");
        private IValueProperty<string> _m_prop_CellFormat;
        public virtual IValueProperty<string> _prop_CellFormat
        {
            get
            {
                if (_m_prop_CellFormat == null)
                    _CreateProperty(_fieldID_CellFormat, ref _m_prop_CellFormat);
                return _m_prop_CellFormat;
            }
            set { _m_prop_CellFormat = value; }
        }
        public string CellFormat
        {
            get { return _prop_CellFormat.Value; }
            set { _prop_CellFormat.Value = value; }
        }

        /// <summary>
        /// _fieldID_FieldID names the stored field, while the FieldID value is a separate Guid held
        /// per group; the two are different things.
        /// </summary>
        public static readonly Guid _fieldID_FieldID = new Guid("d54b07c5-5020-4a81-8d46-4ed5800020f3");
        private IValueProperty<Guid> _m_prop_FieldID;
        public virtual IValueProperty<Guid> _prop_FieldID
        {
            get
            {
                if (_m_prop_FieldID == null)
                    _CreateProperty(_fieldID_FieldID, ref _m_prop_FieldID);
                return _m_prop_FieldID;
            }
            set { _m_prop_FieldID = value; }
        }
        /// <summary>
        /// The Guid value read and written through _prop_FieldID.Value.
        /// </summary>
        public Guid FieldID
        {
            get { return _prop_FieldID.Value; }
            set { _prop_FieldID.Value = value; }
        }

        /// <summary>
        /// The Elements field holds a container of ObjectID references rather than the element
        /// objects.
        /// </summary>
        public static readonly Guid _fieldID_Elements = new Guid("b030cf8c-ffe4-4f1a-924a-4c2e0dfcc21e");
        private IContainerValueProperty<ObjectID> _m_prop_Elements;
        public virtual IContainerValueProperty<ObjectID> _prop_Elements
        {
            get
            {
                if (_m_prop_Elements == null)
                    _CreateProperty(_fieldID_Elements, ref _m_prop_Elements);
                return _m_prop_Elements;
            }
            set { _m_prop_Elements = value; }
        }
        /// <summary>
        /// No setter: callers change the contents through the returned container, and only the
        /// _prop_Elements setter can swap the container object itself.
        /// </summary>
        public IContainerValueProperty<ObjectID> Elements
        {
            // Returns the property object itself, unlike the value properties above, which return
            // its Value.
            get { return _prop_Elements; }
        }
    }
}
