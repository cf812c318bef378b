// Stand-in for Unity's Transform: positions and turns about z (the only turns the scripts make),
// with Unity's sign for rotation.z; localScale is kept but not applied (the scripts only set it to 1).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal float angle;

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Transform parent { get; private set; }

        public int childCount => children.Count;

        float worldAngle => (parent is null ? 0 : parent.worldAngle) + angle;

        public Vector3 position
        {
            get => parent is null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent is null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation => new Quaternion(0, 0, (float)Math.Sin(worldAngle * Math.PI / 360), (float)Math.Cos(worldAngle * Math.PI / 360));

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform has no parent, so this throws in this stub; Unity instead reorders
            // the object among the scene's roots.
            parent.children.Remove(this);
            parent.children.Insert(index, this);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            angle += zAngle;
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 world = position;
            float turned = worldAngle;
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = world;
                angle = turned - (p is null ? 0 : p.worldAngle);
            }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            return turn(point, worldAngle) + position;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            return turn(point - position, -worldAngle);
        }

        static Vector3 turn(Vector3 v, float degrees)
        {
            double radians = degrees * Math.PI / 180, cos = Math.Cos(radians), sin = Math.Sin(radians);
            return new Vector3((float)(v.x * cos - v.y * sin), (float)(v.x * sin + v.y * cos), v.z);
        }

        // A copy of the children, so that a loop may reparent or destroy them.
        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }
}
