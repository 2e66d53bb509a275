// Plain stand-in for the Unity engine: AsyncOperation (scene loads) and ResourceRequest (Resources.LoadAsync).
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            isDone = true;
            Action<AsyncOperation> handlers = completed;
            if (handlers != null) handlers(this);
        }
    }

    /// <summary>Loads at once (the asset is there when asked); a coroutine yielding it resumes next frame.</summary>
    public class ResourceRequest : AsyncOperation
    {
    }
}
