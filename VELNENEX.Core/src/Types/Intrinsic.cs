/*
 * Describes a function that is carried out by a CLR method. The owner type and the parameter list
 * are turned into a signature, and a method named _func_ plus the function name is looked up on
 * the owner's module type and cached. The Static field, held in a lazily created bool property,
 * decides whether the owner's value goes first in that signature.
 */
using System;
using System.Collections.Generic;

namespace VELNENEX.Core.Types
{
    public class Intrinsic : FunctionBase
    {
        public const string _ClassIDString = @"0ac0ac0a-c0ac-0bec-0001-000000000146";
        public static readonly ObjectID _ClassID = new ObjectID(@"0ac0ac0a-c0ac-0bec-0001-000000000146");

        public static readonly Guid _fieldID_Static = new Guid(@"9B39CA39-592F-4689-8B7A-60C8B08B9E23");

        /// <summary>
        /// Cache for the looked-up method; once it is set, no further lookup happens for this
        /// instance.
        /// </summary>
        private System.Reflection.MethodInfo m_MethodInfo = null;
        IValueProperty<bool> _m_prop_Static = default(IValueProperty<bool>);

        public Intrinsic(IComplexProperty parent) : base(parent) { }

        public override bool IsStaticFunction
        {
            get {
                return Static;
            }
        }

        /// <summary>
        /// Builds the argument list in this order: the owner's value type (only for a non-static
        /// value function), then IDependenceTarget, then each parameter's underlying type. Example:
        /// a non-static value function Sum with parameters of types X and Y on a ComplexType looks
        /// for _func_Sum(value type, IDependenceTarget, X, Y) on the owner's underlying CLR type.
        /// When _This is not a Type, null is returned and nothing is cached.
        /// </summary>
        public override System.Reflection.MethodInfo MethodInfo
        {
            get {
                if(m_MethodInfo == null) {
                    Type ownerType = _This as Type;
                    if(ownerType != null) {
                        List<System.Type> argTypes = new List<System.Type>(2 + this.Parameter.Count);
                        if(IsValueFunction && !IsStaticFunction) {
                            argTypes.Add(ownerType._UnderlyingValueType);
                        }
                        argTypes.Add(typeof(IDependenceTarget));

                        for(int index = 0; index < this.Parameter.Count; index++) {
                            Type paramType = _Repository.tryGet<Type>(this.Parameter[index].Type);
                            argTypes.Add(paramType._UnderlyingType);
                        }

                        // Complex owners are searched on their underlying CLR type. Any other
                        // owner is searched on the class of the Type object itself, and there the
                        // method must be static.
                        System.Type moduleType;
                        if(ownerType is ComplexType) {
                            moduleType = ownerType._UnderlyingType;
                        } else {
                            moduleType = ownerType.GetType();
                        }

                        // A lookup exception is only printed; the null check below then reports
                        // the function as not implemented.
                        try {
                            m_MethodInfo = moduleType.GetMethod("_func_" + Name, argTypes.ToArray());
                        } catch(Exception ex) {
                            Console.WriteLine("WARNING: {0} - \n{1}", ex.Message, ex.StackTrace);
                        }

                        if(m_MethodInfo == null) {
                            throw new Exception(string.Format("Function: \"{0}\" not implemented in Module \"{1}\".", Name, moduleType.FullName));
                        }
                        if(!m_MethodInfo.IsStatic && !(ownerType is ComplexType)) {
                            throw new Exception(string.Format("Function: \"_func_{0}\" in Module \"{1}\" mut be \"static\".", Name, moduleType.FullName));
                        }
                    }
                }
                return m_MethodInfo;
            }
        }

        public virtual IValueProperty<bool> _prop_Static
        {
            get {
                if(_m_prop_Static == null) this._CreateProperty<IValueProperty<bool>>(_fieldID_Static, ref _m_prop_Static);
                return _m_prop_Static;
            }
            set {
                _m_prop_Static = value;
            }
        }
        public bool Static
        {
            get {
                return _prop_Static.Value;
            }
            set {
                _prop_Static.Value = value;
            }
        }
    }
}
