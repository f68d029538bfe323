/*
 * Exposes a MeshFilter to the runtime inspector as a single Mesh property bound to sharedMesh. It
 * supplies no gizmo and no converter. The list never changes, so no rebuild callback is attached.
 */
using System;
using System.Reflection;
using UnityEngine;
using Battlehub.Utils;
namespace Battlehub.RTEditor
{
    public class MeshFilterComponentDescriptor : IComponentDescriptor
    {
        public string DisplayName
        {
            get { return ComponentType.Name; }
        }

        public Type ComponentType
        {
            get { return typeof(MeshFilter); }
        }

        public Type GizmoType
        {
            get { return null; }
        }

        public object CreateConverter(ComponentEditor editor)
        {
            return null;
        }

        public PropertyDescriptor[] GetProperties(ComponentEditor editor, object converter)
        {
            // Binds sharedMesh, so an edit assigns the shared asset reference instead of the
            // per-object copy that Unity's mesh getter creates.
            MemberInfo sharedMeshMemberInfo = Strong.MemberInfo((MeshFilter x) => x.sharedMesh);
            return new PropertyDescriptor[]
            {
                new PropertyDescriptor("Mesh", editor.Component, sharedMeshMemberInfo, sharedMeshMemberInfo)
            };
        }
    }
}
