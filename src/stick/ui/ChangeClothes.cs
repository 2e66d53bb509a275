using UnityEngine;

namespace stick.ui
{
    /// <summary>
    /// Switches a unit preview between its looks: the children body_1..body_3 and
    /// weapon_1..weapon_3, one of each shown.
    /// </summary>
    public class ChangeClothes : MonoBehaviour
    {
        /// <summary>
        /// Same numbering as Server.get_role_level, 1 to 3.
        /// </summary>
        public enum Level
        {
            Level1 = 1,
            Level2,
            Level3,
        }

        public void setBodyLevel(Level level)
        {
            showLevel("body_", level);
        }

        public void setWeaponLevel(Level level)
        {
            showLevel("weapon_", level);
        }

        private void showLevel(string prefix, Level level)
        {
            for (int i = (int)Level.Level1; i <= (int)Level.Level3; i++)
            {
                Transform look = transform.Find(prefix + i);
                // A unit without a look of some level simply lacks that child.
                if (null != look)
                    look.gameObject.SetActive(i == (int)level);
            }
        }
    }
}
