using UnityEngine;
using UnityEngine.UI;

namespace stick.role
{
    /// <summary>
    /// Health bar over a unit or castle: blood's fill is the share of health left, and gold shows
    /// "+n" for a moment when gold is brought home. Either image may be absent.
    /// </summary>
    public class BloodStrip : MonoBehaviour
    {
        public Image blood;
        public Text gold;

        private const float _ShowGoldTime = 1.5f;
        private float _elapseGold = _ShowGoldTime;

        public void setValue(float a_Ratio)
        {
            if (blood) blood.fillAmount = Mathf.Clamp01(a_Ratio);
        }

        public void showGold(int a_Gold)
        {
            if (!gold) return;
            gold.text = "+" + a_Gold;
            gold.gameObject.SetActive(true);
            _elapseGold = 0;
        }

        void Update()
        {
            if (_elapseGold >= _ShowGoldTime) return;
            _elapseGold += Time.deltaTime;
            if (_elapseGold >= _ShowGoldTime && gold)
            {
                gold.gameObject.SetActive(false);
            }
        }
    }
}
