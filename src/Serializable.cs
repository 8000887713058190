/*
 * Structs marked Serializable that hold the components of a Vector3 or a Vector2 as private
 * floats. Set copies the components in, and Get builds a new vector from them.
 */
using UnityEngine;

namespace Balancity
{
    [System.Serializable]
    public struct V3Serializable
    {
        float x;
        float y;
        float z;

        public void Set(Vector3 v)
        {
            x = v.x;
            y = v.y;
            z = v.z;
        }

        public Vector3 Get()
        {
            return new Vector3(x, y, z);
        }
    }

    [System.Serializable]
    public struct V2Serializable
    {
        float x;
        float y;

        public void Set(Vector2 v)
        {
            x = v.x;
            y = v.y;
        }

        public Vector2 Get()
        {
            return new Vector2(x, y);
        }

    }


}
