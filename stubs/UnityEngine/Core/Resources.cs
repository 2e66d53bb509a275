// Plain stand-in for the Unity engine: Resources, the assets the host registered with Engine.RegisterResource
// (null for any other path).
using System;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) { return Engine.LoadResource(path); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object obj = Load(path);
            if (obj is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
            return systemTypeInstance.IsInstanceOfType(obj) ? obj : null;
        }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static ResourceRequest LoadAsync(string path)
        {
            Load(path);
            ResourceRequest request = new ResourceRequest();
            request.Complete();
            return request;
        }
    }
}
