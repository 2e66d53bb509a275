using UnityEngine;
using stick.ai;

namespace stick.role
{
    /// <summary>
    /// One buff or debuff on a unit or castle. It asks its owner to rebuild attributes when it starts
    /// and when its duration has run out (it then disables itself and the owner removes it).
    /// </summary>
    public class BuffComponent : MonoBehaviour
    {
        public enum BufferType
        {
            Buff,
            Debuff
        }

        public BufferType buffType;
        public Buff buffInfo;
        public Debuff debuffInfo;

        private float _remain;

        void Start()
        {
            restart();
            notifyOwner();
        }

        /// <summary>
        /// Starts the duration again (the same effect landing again refreshes it).
        /// </summary>
        public void restart()
        {
            _remain = buffType == BufferType.Buff ? buffInfo.duration : debuffInfo.duration;
        }

        void Update()
        {
            _remain -= Time.deltaTime;
            if (_remain <= 0)
            {
                enabled = false;
                notifyOwner();
            }
        }

        void notifyOwner()
        {
            IMovement movement = GetComponent<IMovement>();
            if (null != movement)
            {
                movement.BufferUpdateNotify();
                return;
            }
            AIManager manager = GetComponent<AIManager>();
            if (null != manager)
            {
                manager.BufferUpdateNotify();
            }
        }
    }
}
