// Plain stand-in for the Unity engine: Behaviour, a component that can be enabled or disabled
// (OnEnable / OnDisable follow, Update and friends run only while enabled).
namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                Engine.EnabledChanged(this);
            }
        }
    }
}
