/*
 * Returns the object's component of type T, adding a new one when none is found.
 */
using UnityEngine;

namespace SelbeRio.Interface.Utils
{
    public static class GameObjectExtensions
    {
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            return gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
        }
    }
}
