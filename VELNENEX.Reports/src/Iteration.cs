/*
 * Declares the Iteration report object: a class ID and one container property, Elements, holding
 * object IDs. The backing property object is created on first access through _CreateProperty and
 * then reused, so every read of Elements works on the same container.
 */
using System;
using VELNENEX.Core;

namespace VELNENEX.Reports
{
    /// <summary>
    /// Report element repeated for each object of an IIteration; Elements are the tables and groups it repeats.
    /// </summary>
    public class Iteration : VELNENEX.Core.Object
    {
        public const string _ClassIDString = "b9187fea-1e02-42ab-96bc-2ded4ddf5f2f";
        /// <summary>
        /// Parsed once from _ClassIDString, so the string and the ObjectID always name the same
        /// class.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public Iteration(IComplexProperty parent) : base(parent)
        {
        }

        public static readonly Guid _fieldID_Elements = new Guid("8acf1e60-0323-42f6-8ac5-cd86d031a54b");
        private IContainerValueProperty<ObjectID> _m_prop_Elements;
        public virtual IContainerValueProperty<ObjectID> _prop_Elements
        {
            get
            {
                // Null until the first get creates it; assigning _prop_Elements replaces the
                // cached object, and later gets return the assigned one without creating another.
                if (_m_prop_Elements == null)
                    _CreateProperty(_fieldID_Elements, ref _m_prop_Elements);
                return _m_prop_Elements;
            }
            set { _m_prop_Elements = value; }
        }
        /// <summary>
        /// Returns the container itself with no setter, so callers change its contents in place.
        /// </summary>
        public IContainerValueProperty<ObjectID> Elements
        {
            get { return _prop_Elements; }
        }
    }
}
