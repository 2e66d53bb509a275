/*
 * Holds a lazily created, process-wide map from name to GameObject, so a loaded object can be
 * recorded once under its name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace utils
{
    public class ResourcesDic
    {
        private static ResourcesDic _instance;
        ResourcesDic()
        {
            _resDic = new Dictionary<string, GameObject>();
        }
        public static ResourcesDic getInstance()
        {
            if (_instance == null)
            {
                _instance = new ResourcesDic();
            }
            return _instance;
        }
        //避免反复加载外部资源文件
        private Dictionary<string, GameObject> _resDic;
        /// <summary>
        /// A duplicate name keeps the first object and only logs, where Dictionary.Add would throw.
        /// </summary>
        public void addResToDic(string name, GameObject res)
        {
            if (_resDic.ContainsKey(name))
            {
                Debug.Log("res is exists in ResourcesDic: " + name);
                return;
            }
            _resDic.Add(name, res);
        }

        /// <summary>
        /// Removing a name that is not recorded logs instead of throwing.
        /// </summary>
        public void removeResFromDic(string name)
        {
            if (_resDic.ContainsKey(name))
            {
                _resDic.Remove(name);
            }
            else
            {
                Debug.Log("res is not record in ResourcesDic: " + name);
            }
        }
        
    }
}
