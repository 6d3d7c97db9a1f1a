/*
 * Defines two stored types: Step, a value with the floats StepSize and StepTo, and StepList, an
 * object whose only field is a container of Step values. Both types use the same lazy scheme,
 * where a _prop_ accessor builds its wrapper from a fixed field id on first use and caches it in a
 * private field. StepList.ListOfSteps returns that container wrapper itself. Step's properties
 * pass single values through their wrappers.
 */
using System;
using VELNENEX.Core;

namespace TORDAVAN.UserClient.Data
{
    /// <summary>
    /// One entry of a step list, holding a step size and a target value.
    /// </summary>
    public class Step
        : VELNENEX.Core.ComplexValue
    {
        public static readonly VELNENEX.Core.ObjectID _ClassID = new ObjectID("5123ae8b-f768-4c6b-9001-54496dd2b91f");
        /// <summary>
        /// The string constant repeats the id used for _ClassID. Nothing here derives one from the
        /// other, so a change to one must also be made to the other.
        /// </summary>
        public new const string _ClassIDString = "5123ae8b-f768-4c6b-9001-54496dd2b91f";

        /// <summary>
        /// Both wrappers below are created lazily from their field ids on first access and cached.
        /// </summary>
        public Step(IComplexProperty parent)
            : base(parent)
        {
        }

        public virtual IValueProperty<float> _prop_StepSize
        {
            get
            {
                if(null == m_prop_StepSize)
                    _CreateProperty<IValueProperty<float>>(_fieldID_StepSize, ref m_prop_StepSize);
                return m_prop_StepSize;
            }
            set
            {
                m_prop_StepSize = value;
            }
        }
        public static readonly System.Guid _fieldID_StepSize = new System.Guid("a4cf75c7-71ee-42a3-a4c2-1ba7be622172");
        /// <summary>
        /// StepSize and StepTo are independent. Nothing here checks that StepSize is non-zero or
        /// relates it to StepTo, so any such rule is left to callers.
        /// </summary>
        public float StepSize
        {
            get
            {
                return _prop_StepSize.Value;
            }
            set
            {
                _prop_StepSize.Value = value;
            }
        }

        public virtual IValueProperty<float> _prop_StepTo
        {
            get
            {
                if (null == m_prop_StepTo)
                    _CreateProperty<IValueProperty<float>>(_fieldID_StepTo, ref m_prop_StepTo);
                return m_prop_StepTo;
            }
            set
            {
                m_prop_StepTo = value;
            }
        }
        public static readonly System.Guid _fieldID_StepTo = new System.Guid("f71dd45d-357f-429d-a0af-4ded110023e6");
        public float StepTo
        {
            get
            {
                return _prop_StepTo.Value;
            }
            set
            {
                _prop_StepTo.Value = value;
            }
        }
        /// <summary>
        /// Both fields start null, which is what each getter tests before it creates a wrapper.
        /// </summary>
        private IValueProperty<float> m_prop_StepSize;
        private IValueProperty<float> m_prop_StepTo;
    }

    /// <summary>
    /// A stored object that holds an ordered container of Step entries.
    /// </summary>
    public class StepList
        : VELNENEX.Core.Object
    {
        public static readonly VELNENEX.Core.ObjectID _ClassID = new ObjectID("6b589543-f3a4-4f13-be09-4aa59a533c39");
        public new const string _ClassIDString = "6b589543-f3a4-4f13-be09-4aa59a533c39";

        public StepList(IComplexProperty parent)
            : base(parent)
        {
        }

        public virtual IContainerValueProperty<Step> _prop_ListOfSteps
        {
            get
            {
                // The type argument IContainerValueProperty<Step> asks _CreateProperty for a
                // container of Step entries rather than a single value, unlike the float fields of
                // Step.
                if (null == m_prop_ListOfSteps)
                    _CreateProperty<IContainerValueProperty<Step>>(_fieldID_ListOfSteps, ref m_prop_ListOfSteps);
                return m_prop_ListOfSteps;
            }
            set
            {
                m_prop_ListOfSteps = value;
            }
        }
        public static readonly System.Guid _fieldID_ListOfSteps = new System.Guid("793d24e3-1cb7-4086-a63a-4474e2f7d5b9");
        /// <summary>
        /// This exposes the container property itself rather than a copy, so changes made through
        /// it act on the stored list.
        /// </summary>
        public IContainerValueProperty<Step> ListOfSteps
        {
            get
            {
                return _prop_ListOfSteps;
            }
            // The setter replaces the cached wrapper exactly as assigning _prop_ListOfSteps does.
            // Assigning null makes the next get build a new wrapper from _fieldID_ListOfSteps.
            set
            {
                _prop_ListOfSteps = value;
            }
        }
        private IContainerValueProperty<Step> m_prop_ListOfSteps;
    }
}
