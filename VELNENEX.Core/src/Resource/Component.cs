/*
 * Object subclass that implements IResourceProvider; the constructor passes the parent to Object
 * and _Initialize only calls the base version.
 */
using System;
using VELNENEX.Core.Attributes;
using VELNENEX.Core.Resource.ToolConfiguration;
using VELNENEX.Core.Types.Geometry;

namespace VELNENEX.Core.Resource
{
    public partial class Component : Object, IResourceProvider
    {
        #region Constructors

        public Component(IComplexProperty parent) : base(parent) {}

        #endregion

        #region Public methods

        public override void _Initialize()
        {
            base._Initialize();
        }

        #endregion
    }
}
