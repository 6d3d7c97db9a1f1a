/*
 * Defines a string type whose properties are hashed variants. The two property factories build
 * HashedSourceProperty or HashedBabblingProperty, closed over the parent index type. Import,
 * deserialization and local copy defer to the String base. Remote import and remote copy skip the
 * property and push a ValueChanged modification onto the repository instead.
 */
using System;
using System.IO;
using VELNENEX.Core.Modification;

namespace VELNENEX.Core.Types
{
    public class HashedString : String
    {
        public const string _ClassIDString = @"E17F40F7-0B37-430E-A17A-B5D509ECFE18";
        public static readonly ObjectID _ClassID = new ObjectID(@"E17F40F7-0B37-430E-A17A-B5D509ECFE18");
        public static readonly ObjectID _TypeID = new ObjectID(@"2967579C-0F64-489D-A7A3-34E8B3C1F162");

        public HashedString(IComplexProperty parent) : base(parent) { }

        /// <summary>
        /// Closes HashedSourceProperty over parentIndexType and creates it by reflection with this
        /// type, the parent, the index and two nulls. valueType, initExpression and expression are
        /// not passed on. A constructor that doesn't fit these five arguments fails only at run
        /// time, in Activator.CreateInstance.
        /// </summary>
        public override IPropertyBase _CreateSourceProperty(Type valueType
                                               , IPropertyBase parent
                                               , System.Type parentIndexType
                                               , object parentIndex
                                               , object initExpression
                                               , System.Delegate expression)
        {
            System.Type propType = typeof(HashedSourceProperty<>).MakeGenericType(new System.Type[] { parentIndexType });
            IPropertyBase prop = (IPropertyBase)Activator.CreateInstance(propType, new object[] { this, parent, parentIndex, null, null });
            return prop;
        }

        /// <summary>
        /// Same reflective construction as _CreateSourceProperty, but with HashedBabblingProperty.
        /// </summary>
        public override IPropertyBase _CreateBabblingProperty(Type valueType
                                                             , IPropertyBase parent
                                                             , System.Type parentIndexType
                                                             , object parentIndex
                                                             , object initExpression
                                                             , System.Delegate expression)
        {
            System.Type propType = typeof(HashedBabblingProperty<>).MakeGenericType(new System.Type[] { parentIndexType });
            IPropertyBase prop = (IPropertyBase)Activator.CreateInstance(propType, new object[] { this, parent, parentIndex, null, null });
            return prop;
        }

        public override bool _Import(IPropertyBase target, ImportContext context)
        {
            return base._Import(target, context);
        }

        /// <summary>
        /// Reads the element's content as text, converts it with String._StringToByteArray and
        /// pushes the bytes as one ValueChanged on the repository. The result tells the caller
        /// whether the reader has reached the end of input.
        /// </summary>
        public override bool _RemoteImport( ImportContext context
                                          , Detail detailHead
                                          , Detail detail)
        {
            string value = context.Reader.ReadContentAsString();
            ((IPropertyBase)context.Repository).PushModification(new ValueChanged(detailHead, String._StringToByteArray(value), true));
            return context.Reader.EOF;
        }

        public override void _Deserialize(IDeserializationContext context, BinaryReader input, IPropertyBase target)
        {
            base._Deserialize(context, input, target);
        }

        public override IPropertyBase _LocalCopy(LocalCopyContext context
                                               , IPropertyBase source
                                               , IRepository dstRepository
                                               , IPropertyBase target)
        {
            return base._LocalCopy(context, source, dstRepository, target);
        }

        /// <summary>
        /// Pushes the source property itself, not bytes taken from it, as the changed value on the
        /// destination repository; detail is not used.
        /// </summary>
        public override void _RemoteCopy( RemoteCopyContext context
                                        , IPropertyBase source
                                        , Detail detailHead
                                        , Detail detail)
        {
            ((IPropertyBase)context.DstRepository).PushModification(new ValueChanged(detailHead, source, true));
        }
    }
}
