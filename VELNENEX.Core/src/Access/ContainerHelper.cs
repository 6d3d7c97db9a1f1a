/*
 * Checks and carries out operations that put objects into containers. It resolves the item type a
 * container accepts from its container property and decides whether a type or object fits: either
 * an exact match or a subclass of a complex type. It combines that check with permission checks.
 * MoveObject, CopyObject and AppendObject each verify permissions through PermissionHelper and
 * type compatibility before calling Append on the target container. Moving and appending do not
 * reject an object already in the target; they only log it. Moving also removes the object from
 * the source and repoints its Parent.
 */
namespace VELNENEX.Core.Access
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using log4net;
    using Core.Types;
    using Object = Core.Object;

    /// <summary>
    /// Provides reasonable default implementations for handling of containers.
    /// </summary>
    /// <remarks>It is highly recommended to use these helper methods in <b>all</b> actions with and on containers.</remarks>
    public static class ContainerHelper
    {
        #region type helpers

        /// <summary>
        /// Reads the component type of the container's property. A null container, or a property
        /// type that is not a Container, gives ObjectID.Null instead of throwing.
        /// </summary>
        public static ObjectID GetItemsTypeID(IContainerBase container)
        {
            var containerProperty = container?.PropertyType as Container;
            var itemsTypeID = containerProperty?.ComponentType ?? ObjectID.Null;
            return itemsTypeID;
        }

        /// <summary>
        /// Resolves the item type id through the container's own repository; a null repository, or
        /// an id it cannot resolve as a Type, yields null.
        /// </summary>
        public static Core.Types.Type GetItemsType(IContainerBase container)
        {
            ObjectID itemsTypeID = GetItemsTypeID(container);
            var repo = container._Repository;
            return repo?.TryGet<Core.Types.Type>(itemsTypeID);
        }

        #endregion

        #region compatibility & basic access

        /// <summary>
        /// Throws IncompatibleTypeException carrying both the object and the container when the
        /// object's class does not fit; the type-id variant below passes only the container.
        /// </summary>
        public static void VerifyIsCompatibleItem(IContainerBase container, Object desiredItem)
        {
            if (!IsCompatibleItemType(container, desiredItem.Class))
                throw new IncompatibleTypeException(desiredItem, container);
        }

        public static void VerifyIsCompatibleItemType(IContainerBase container, ObjectID desiredTypeId)
        {
            if (!IsCompatibleItemType(container, desiredTypeId))
                throw new IncompatibleTypeException(container);
        }

        /// <summary>
        /// Returns false for a null container or a null type id. An exact id match succeeds.
        /// Otherwise the desired id must resolve to a ComplexType that is a subclass of the
        /// expected type: a container of complex type A accepts B when B derives from A. An id that
        /// is not a ComplexType falls through to false.
        /// </summary>
        public static bool IsCompatibleItemType(IContainerBase container, ObjectID desiredTypeId)
        {
            if (container == null)
                return false;

            if (desiredTypeId.IsNull())
                return false;

            IRepository repo = container._Repository;
            Core.Types.Type expectedType = GetItemsType(container);
            if (expectedType.ObjectID == desiredTypeId)
                return true;

            // the subclass of a compound type is also compound
            var expectedComplexType = expectedType as Core.Types.ComplexType;
            var desiredComplexType = repo.TryGet<Core.Types.ComplexType>(desiredTypeId);
            return desiredComplexType?.IsSubclassOf(expectedComplexType) ?? false;
        }

        /// <summary>
        /// True only when the container's item type is an ObjectType; a null container or an
        /// unresolved item type gives false.
        /// </summary>
        public static bool IsObjectContainer(IContainerBase container)
        {
            if (container == null)
                return false;

            Core.Types.Type itemType = GetItemsType(container);
            return itemType is Core.Types.ObjectType;
        }

        public static void VerifyIsWriteable(IContainerBase container)
        {
            PermissionHelper.VerifyIsWriteable(container._This);
        }

        /// <summary>
        /// Non-throwing check on the container's owning object; a null anywhere along the chain
        /// gives false rather than an exception.
        /// </summary>
        public static bool IsWriteable(IContainerBase container)
        {
            return container?._Object?.IsWriteable() ?? false;
        }

        /// <summary>
        /// Narrower than CanAddItem: the desired id must first resolve to an ObjectType in the
        /// container's repository, so ids of other kinds of type are refused here.
        /// </summary>
        public static bool CanAddObject(IContainerBase container, ObjectID desiredTypeId)
        {
            var repo = container?._Repository;
            var type = repo?.TryGet<Core.Types.ObjectType>(desiredTypeId);
            if (type == null)
                return false;

            return CanAddItem(container, desiredTypeId);
        }

        /// <summary>
        /// Checks run in order, and the first failing one returns false: null inputs, then write
        /// permission on the container's object, then type compatibility.
        /// </summary>
        public static bool CanAddItem(IContainerBase container, ObjectID desiredTypeId)
        {
            if (container == null || desiredTypeId.IsNull())
                return false;

            // permission check on this object
            if (!IsWriteable(container))
                return false;

            if (!IsCompatibleItemType(container, desiredTypeId))
                return false;

            return true;
        }
        #endregion

        #region move/copy/append

        /// <summary>
        /// Move an object from one container to another container.
        /// </summary>
        /// <param name="source">The source container the object is removed from.</param>
        /// <param name="movingObject">The object that is going to be moved.</param>
        /// <param name="target">The target container the object is moved to.</param>
        public static void MoveObject(IContainerBase source, Object movingObject, IContainerBase target)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (movingObject == null)
                throw new ArgumentNullException(nameof(movingObject));

            if (target == null)
                throw new ArgumentNullException(nameof(target));

            var sourceObject = source._This;
            var targetObject = target._This;

            // Reference comparison of the two containers; an identical pair is only logged, and
            // the method returns before any permission check.
            if (source == target)
            {
                Log.Info("Move has no effect: Source and Target are identical");
                return;
            }

            // permission check on all objects
            PermissionHelper.VerifyIsWriteable(sourceObject);
            // The moving object itself must be writeable too, since its Parent may be rewritten at
            // the end of the move.
            PermissionHelper.VerifyIsWriteable(movingObject);
            PermissionHelper.VerifyIsWriteable(targetObject);

            VerifyIsCompatibleItem(target, movingObject);

            // Rejects moves into the moving object's own subtree. If any segment of the target's
            // path carries the moving object's id, as when moving folder A into a container below
            // A, the repository would end up in a loop. In that case TargetIsSubordinateException
            // is thrown.
            var targetPath = new ObjectPath(targetObject);
            bool targetIsSubordinate = targetPath.Segments
                .Any(targetSuperordnate => targetSuperordnate.ObjectID == movingObject.ObjectID);
            if (targetIsSubordinate)
                throw new TargetIsSubordinateException(movingObject, targetObject);

            LogIfAlreadyExists(movingObject, target);

            // The object is appended to the target before it is looked up in the source. If the
            // source does not hold it, that is only logged and the object still ends up in the
            // target.
            target.Append(movingObject);
            int index = source.IndexOf(movingObject.ObjectID);
            if (index == -1)
                LogThatDoesNotExist(movingObject, source);
            else
                source.Remove(index);

            UpdateParentAfterObjectMove(source, movingObject, target);
        }

        /// <summary>
        /// Rewrites Parent only when it still points at the source container's object; an object
        /// whose Parent was elsewhere keeps it. MoveObject calls this last, after both lists have
        /// changed.
        /// </summary>
        public static void UpdateParentAfterObjectMove(IContainerBase source, Object movedObject, IContainerBase target)
        {
            var sourceObject = source._This;
            var targetObject = target._This;

            if (movedObject.Parent == sourceObject.ObjectID)
                movedObject.Parent = targetObject.ObjectID;
        }

        /// <summary>
        /// Copy an object from another location to a target location.
        /// </summary>
        /// <param name="source">Location of the source object.</param>
        /// <param name="target">The target container the object is copied to.</param>
        public static Object CopyObject(ObjectID source, IContainerBase target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            // The source header is looked up through the target's repository, so the source id
            // must belong to that repository; an unknown id throws ObjectNotFoundException.
            var sourceObject = target._Repository.TryGetHeader<Object>(source);
            if (sourceObject == null)
                throw new ObjectNotFoundException(source);

            var targetObject = target._This;

            // permission check on all objects
            PermissionHelper.VerifyIsReadable(sourceObject);
            PermissionHelper.VerifyIsWriteable(targetObject);

            VerifyIsCompatibleItem(target, sourceObject);

            var repo = target._Repository;
            // The repository creates the copy and returns its new id. The copy, not the original,
            // is appended and returned, and the source stays where it was.
            var newObjectID = repo.Copy(source);
            var newObject = repo.TryGetHeader<Object>(newObjectID);

            target.Append(newObject);
            return newObject;
        }

        /// <summary>
        /// Append an object
        /// </summary>
        /// <param name="source">Location of the source object.</param>
        /// <param name="target">The target container the object is appended to.</param>
        /// <returns>Returns the source object that has just been appended to the target, the target parameter.</returns>
        public static Object AppendObject(ObjectID source, IContainerBase target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            // Unlike CopyObject, the very same object is appended, so it may end up listed in
            // several containers. The source only needs to be readable, while the target must be
            // writeable.
            Object sourceObject = target._Repository.TryGetHeader<Object>(source);
            if (sourceObject == null)
                throw new ObjectNotFoundException(source);

            Object targetObject = target._This;

            // permission check on all objects
            PermissionHelper.VerifyIsReadable(sourceObject);
            PermissionHelper.VerifyIsWriteable(targetObject);

            VerifyIsCompatibleItem(target, sourceObject);

            // now the "action"
            LogIfAlreadyExists(sourceObject, target);
            // The info log is the only reaction here to an object that is already present; what
            // Append then does with it is up to the container.
            target.Append(sourceObject);
            return sourceObject;
        }

        #endregion

        #region helpers

        // helper for info logging
        private static void LogIfAlreadyExists(Object source, IContainerBase target)
        {
            // The logging helpers only write info messages and return quietly on null input, so
            // they never interrupt the calling operation.
            if (source == null || target == null)
                return;

            if (target.ContainsID(source.ObjectID))
            {
                Log.Info(
                    $"Object '{source.Name}' ({source.ObjectID}) already exists in '{target._This.Name}' (ID {target._This.ObjectID}, field {target._TopField}).");
            }
        }

        // helper for info logging
        private static void LogIfDoesNotExist(Object source, IContainerBase target)
        {
            if (source == null || target == null)
                return;

            if (!target.ContainsID(source.ObjectID))
            {
                LogThatDoesNotExist(source,target);
            }
        }

        // helper for info logging
        private static void LogThatDoesNotExist(Object source, IContainerBase target)
        { 
            if (source == null || target == null)
                return;
            
            Log.Info($"Object '{source.Name}' ({source.ObjectID}) does not exist in '{target._This.Name}' (ID {target._This.ObjectID}, field {target._TopField}).");
        }
        #endregion

        /// <summary>
        /// One log4net logger per declaring type, resolved through reflection so that the logger
        /// name follows the class.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
