/*
 * Tells the runtime inspector which MeshCollider members to show. GetProperties reads the
 * collider's current convex flag and picks one of two property lists. Only the Convex entry
 * carries a callback that rebuilds the editor. Toggling Convex therefore runs GetProperties again,
 * and Is Trigger appears or disappears. No gizmo or converter is supplied.
 */
using System;
using System.Reflection;
using UnityEngine;

using Battlehub.Utils;

namespace Battlehub.RTEditor
{
    public class MeshColliderComponentDescriptor : IComponentDescriptor
    {
        public string DisplayName
        {
            // Derived from the type, so the label reads "MeshCollider".
            get { return ComponentType.Name; }
        }

        public Type ComponentType
        {
            get { return typeof(MeshCollider); }
        }

        public Type GizmoType
        {
            get { return null; }
        }

        /// <summary>
        /// Returns null, and GetProperties ignores its converter argument, so properties are bound
        /// straight to the component.
        /// </summary>
        public object CreateConverter(ComponentEditor editor)
        {
            return null;
        }

        public PropertyDescriptor[] GetProperties(ComponentEditor editor, object converter)
        {
            MeshCollider collider = (MeshCollider)editor.Component;
            // Rebuilding the whole editor is what lets a Convex change swap between the two lists
            // below.
            PropertyEditorCallback callback = () => editor.BuildEditor();
            // Each MemberInfo is resolved from a lambda, so the members are checked at compile
            // time instead of being found by string names.
            MemberInfo convexMemberInfo = Strong.MemberInfo((MeshCollider x) => x.convex);
            MemberInfo isTriggerMemberInfo = Strong.MemberInfo((MeshCollider x) => x.isTrigger);
            MemberInfo physicMaterialMemberInfo = Strong.MemberInfo((MeshCollider x) => x.sharedMaterial);
            MemberInfo sharedMeshMemberInfo = Strong.MemberInfo((MeshCollider x) => x.sharedMesh);
            // A convex collider yields four entries including Is Trigger; a non-convex one yields
            // three without it.
            if(collider.convex)
            {
                return new PropertyDescriptor[]
                {
                    new PropertyDescriptor("Convex", editor.Component, convexMemberInfo, convexMemberInfo, callback),
                    new PropertyDescriptor("Is Trigger", editor.Component, isTriggerMemberInfo, isTriggerMemberInfo),
                    new PropertyDescriptor("Material", editor.Component, physicMaterialMemberInfo, physicMaterialMemberInfo),
                    new PropertyDescriptor("Mesh", editor.Component, sharedMeshMemberInfo, sharedMeshMemberInfo)
                };
            }
            else
            {
                return new PropertyDescriptor[]
                {
                    new PropertyDescriptor("Convex", editor.Component, convexMemberInfo, convexMemberInfo, callback),
                     new PropertyDescriptor("Material", editor.Component, physicMaterialMemberInfo, physicMaterialMemberInfo),
                    new PropertyDescriptor("Mesh", editor.Component, sharedMeshMemberInfo, sharedMeshMemberInfo),
                };
            }
        }
    }
}
