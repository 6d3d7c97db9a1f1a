namespace VELNENEX.Forms.Controls.Desktop
{
    using System;
    using System.Windows.Forms;
    using VELNENEX.Core;

    /// <summary>
    /// Stored desktop page that shows the objects of one dictionary (Root) as a list.
    /// CreateControl builds the WinForms list view of the page.
    /// </summary>
    public class DesktopExplorer : VELNENEX.Core.Object
    {
        public const string _ClassIDString = "6b1d4f82-3e5a-4c9f-8b72-1d8e2f3a4c07";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public static readonly Guid _fieldID_Root = new Guid("6b1d4f82-3e5a-4c9f-8b72-1d8e2f3a4d08");

        private IValueProperty<ObjectID> _m_prop_Root;

        public DesktopExplorer(IComplexProperty parent) : base(parent) { }

        /// <summary>
        /// A list view with one row per object of the Root dictionary (name and class name).
        /// </summary>
        public virtual Control CreateControl()
        {
            ListView list = new ListView();
            list.View = System.Windows.Forms.View.Details;
            list.Dock = DockStyle.Fill;
            list.Columns.Add("Name");
            list.Columns.Add("Class");
            Dictionary root = _Repository.TryGet<Dictionary>(Root);
            if (root != null)
            {
                foreach (ObjectID id in root.Objects)
                {
                    VELNENEX.Core.Object obj = _Repository.TryGetObject(id)?.ObjectValue;
                    if (obj == null)
                        continue;
                    ListViewItem item = new ListViewItem(obj.Name);
                    item.SubItems.Add(obj._ComplexType.Name);
                    item.Tag = id;
                    list.Items.Add(item);
                }
            }
            return list;
        }

        public virtual IValueProperty<ObjectID> _prop_Root
        {
            get
            {
                if (_m_prop_Root == null)
                    _CreateProperty(_fieldID_Root, ref _m_prop_Root);
                return _m_prop_Root;
            }
            set { _m_prop_Root = value; }
        }

        public ObjectID Root
        {
            get { return _prop_Root.Value; }
            set { _prop_Root.Value = value; }
        }
    }
}
