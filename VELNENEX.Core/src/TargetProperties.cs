/*
 * Collects small property subclasses that attach side effects to value changes. The Group and Name
 * variants forward a change to the repository's GroupManager after the base handling. The hashed
 * variants replace every string they store with a BCrypt hash. ValueChangedEventArgs carries a
 * change's old value and originating property. Each class adds only an override or two on top of
 * its babbling, gossip, source or target base.
 */
using System;
using VELNENEX.Core.Expression;
using VELNENEX.Core.Modification;

namespace VELNENEX.Core
{
    public class GroupBabblingProperty<TPropertyType, TParentIndexType> : BabblingProperty<TPropertyType, TParentIndexType>
    {
        public GroupBabblingProperty(Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, TPropertyType initExpression)
            : base(propertyType, parent, parentIndex, initExpression)
        {
        }

        public GroupBabblingProperty(Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, object initExpression, System.Delegate expression)
            : base(propertyType, parent, parentIndex, initExpression, expression)
        {
        }

        void ShowGroup(Object current, ObjectID oldGroup, ObjectID newGroup)
        {
            Console.WriteLine("DEBUG: (GroupModified) Obejct : {0} ({1})  Old Group:  {2}   New Group: {3}", current.ObjectID, (current.Name != null) ? current.Name : "---", oldGroup, newGroup);
        }

        /// <summary>
        /// The sender must implement IValueProperty&lt;ObjectID&gt; and oldValue must unbox to
        /// ObjectID; the GroupManager then receives the owning object with the old and new group
        /// IDs.
        /// </summary>
        public override void PropertyModified(IPropertyBase sender, object oldValue)
        {
            base.PropertyModified(sender, oldValue);
            VELNENEX.Core.IValueProperty<ObjectID> objid_prop = sender as IValueProperty<ObjectID>;
            ObjectID oldid = (ObjectID)oldValue;
            GroupManager.GetGroupManager(_Repository).GroupModified(_This, oldid, objid_prop._Value);
        }
    }


    /// <summary>
    /// Source-side counterpart of the group property, with the same GroupManager notification.
    /// </summary>
    public class GroupSourceProperty<TPropertyType, TParentIndexType> : SourceProperty<TPropertyType, TParentIndexType>
    {
        public GroupSourceProperty(Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex)
            : base(propertyType, parent, parentIndex)
        {
        }

        public GroupSourceProperty(Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, TPropertyType initExpression)
            : base(propertyType, parent, parentIndex, initExpression)
        {
        }

        public GroupSourceProperty(Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, object initExpression, Delegate expression)
            : base(propertyType, parent, parentIndex, initExpression, expression)
        {
        }

        /// <summary>
        /// Runs the base handling first, then passes the old and new group IDs to the repository's
        /// GroupManager.
        /// </summary>
        public override void PropertyModified(IPropertyBase sender, object oldValue)
        {
            base.PropertyModified(sender, oldValue);
            VELNENEX.Core.IValueProperty<ObjectID> objid_prop = sender as IValueProperty<ObjectID>;
            ObjectID oldid = (ObjectID)oldValue;
            GroupManager.GetGroupManager(_Repository).GroupModified(_This, oldid, objid_prop._Value);
        }
    }

    /// <summary>
    /// Target-side counterpart; only the constructor taking an untyped initial value and delegate
    /// is offered.
    /// </summary>
    public class GroupTargetProperty<TPropertyType, TParentIndexType> : TargetProperty<TPropertyType, TParentIndexType>
    {
        public GroupTargetProperty(Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, object initExpression, Delegate expression)
            : base(propertyType, parent, parentIndex, initExpression, expression)
        {
        }

        public override void PropertyModified(IPropertyBase sender, object oldValue)
        {
            base.PropertyModified(sender, oldValue);
            VELNENEX.Core.IValueProperty<ObjectID> objid_prop = sender as IValueProperty<ObjectID>;
            ObjectID oldid = (ObjectID)oldValue;
            GroupManager.GetGroupManager(_Repository).GroupModified(_This, oldid, objid_prop._Value);
        }
    }

    /// <summary>
    /// Stores only BCrypt hashes of the strings assigned to it.
    /// </summary>
    public class HashedBabblingProperty<TParentIndexType> : BabblingProperty<string, TParentIndexType>
    {
        public HashedBabblingProperty(Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, object initExpression, System.Delegate expression)
            : base(propertyType, parent, parentIndex, initExpression, expression)
        {
        }

        /// <summary>
        /// Null becomes the empty string before hashing, and each call draws a new salt with cost
        /// 10 (2^10 key-expansion rounds), so assigning the same text twice stores two different
        /// hashes.
        /// </summary>
        public override void SetValue(string value, bool notifyValueChanged, bool pushModification)
        {
            string hashed = Tools.General.BCryptNET.BCrypt.HashPassword((value != null) ? value : "", Tools.General.BCryptNET.BCrypt.GenerateSalt(10));
            base.SetValue(hashed, notifyValueChanged, pushModification);
        }

        public override void ApplyModification(Modification.Modification modification, Modification.Detail detail)
        {
            // Only whole-value modifications are handled; with a detail, the warning below is
            // printed and nothing is applied.
            if (detail == null)
            {
                object oldValue = m_Value;
                // The cast result is dereferenced below, so the modification must be a
                // ValueChanged.
                ValueChanged valueChanged = modification as ValueChanged;
                // The modification first writes the incoming text, which is then replaced by its
                // hash.
                modification.Apply(this);

                string hashed = Tools.General.BCryptNET.BCrypt.HashPassword((_Value != null) ? _Value : "", Tools.General.BCryptNET.BCrypt.GenerateSalt(10));
                _Value = hashed;
                // The modification's payload is overwritten with the hashed bytes before it is
                // pushed, so the repository receives the hash instead of the applied text.
                valueChanged.ValueData = VELNENEX.Core.Types.String._StringToByteArray(_Value);
                _Repository.PushModification(modification);

                // Once the value is set, property-modified handling runs, then the targets, then
                // the value-changed listeners, all with the value from before the modification.
                PropertyModified(this, oldValue);

                EvalTargets();
                OnValueChanged(oldValue, this);
            }
            else
            {
                System.Console.WriteLine("WARNING  : ({0}.ApplyModification) Detail != null ! : {1}", this.GetType().Name, detail.GetType().Name);
            }
        }
    }

    /// <summary>
    /// Source-side variant that applies the same hashing in SetValue.
    /// </summary>
    public class HashedSourceProperty<TParentIndexType> : SourceProperty<string, TParentIndexType>
    {
        public HashedSourceProperty(Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, object initExpression, System.Delegate expression)
            : base(propertyType, parent, parentIndex, initExpression, expression)
        {
        }

        public override void SetValue(string value, bool notifyValueChanged, bool pushModification)
        {
            string hashed = Tools.General.BCryptNET.BCrypt.HashPassword((value != null) ? value : "", Tools.General.BCryptNET.BCrypt.GenerateSalt(10));
            base.SetValue(hashed, notifyValueChanged, pushModification);
        }

        public override string Value {

            get { return base.Value; }

            // Routes plain assignments through SetValue so they are hashed, with notification and
            // modification push requested.
            set
            {
                SetValue(value, true, true);
            }
        }
    }

    /// <summary>
    /// Event data for a value change: the previous value and the property where the change started.
    /// </summary>
    public class ValueChangedEventArgs : System.EventArgs
    {
        public object OldValue;
        public IPropertyBase Origin;

        public ValueChangedEventArgs()
        {

        }

        public ValueChangedEventArgs(object oldValue, IPropertyBase origin)
        {
            OldValue = oldValue;
            Origin = origin;
        }

        /// <summary>
        /// Prints "&lt;null&gt;" for either missing field; the discard assignments just pass the
        /// chosen strings through as format arguments.
        /// </summary>
        public override string ToString()
        {
            return string.Format("OldValue: {0}   Origin: {1}",
                _ = ( OldValue != null ) ? OldValue.ToString() : "<null>",
                _ = ( Origin != null ) ? Origin.ToString() : "<null>"
                );
        }
    }

    public class NameBabblingProperty<TPropertyType, TParentIndexType> : BabblingProperty<TPropertyType, TParentIndexType>
    {
        public NameBabblingProperty(Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, TPropertyType initExpression)
            : base(propertyType, parent, parentIndex, initExpression)
        {
        }

        public NameBabblingProperty(Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, object initExpression, System.Delegate expression)
            : base(propertyType, parent, parentIndex, initExpression, expression)
        {
        }

        /// <summary>
        /// The sender must be an IValueProperty&lt;string&gt;. The GroupManager gets the owner's
        /// group leader and ID with the old and new names, and true as the final argument.
        /// </summary>
        public override void PropertyModified(IPropertyBase sender, object oldValue)
        {
            base.PropertyModified(sender, oldValue);
            VELNENEX.Core.IValueProperty<string> newName = sender as IValueProperty<string>;
            string oldName = oldValue as string;
            GroupManager.GetGroupManager(_Repository).NameModified(_This._GroupLeader, _This.ObjectID, oldName, newName._Value, true);
        }
    }

    public class NameGossipProperty<TPropertyType, TParentIndexType> : GossipProperty<TPropertyType, TParentIndexType>
    {
        public NameGossipProperty(Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, TPropertyType initExpression, ExpressionDelegate<TPropertyType> expression)
            : base(propertyType, parent, parentIndex, initExpression, expression)
        {
        }

        public NameGossipProperty(Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex, object initExpression, System.Delegate expression)
            : base(propertyType, parent, parentIndex, initExpression, expression)
        {
        }

        /// <summary>
        /// Same as the babbling variant, except that the final argument passed to NameModified is
        /// false.
        /// </summary>
        public override void PropertyModified(IPropertyBase sender, object oldValue)
        {
            base.PropertyModified(sender, oldValue);
            VELNENEX.Core.IValueProperty<string> newName = sender as IValueProperty<string>;
            string oldName = oldValue as string;
            GroupManager.GetGroupManager(_Repository).NameModified(_This._GroupLeader, _This.ObjectID, oldName, newName._Value, false);
        }
    }
}
