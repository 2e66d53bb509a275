// Plain stand-in for the Unity engine: AsyncOperation (scene loads) and ResourceRequest (Resources.LoadAsync).
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }

        internal void Complete()
        {
            isDone = true;
        }
    }

    /// <summary>Loads at once (the asset is there when asked); a coroutine yielding it resumes next frame.</summary>
    public class ResourceRequest : AsyncOperation
    {
    }
}
