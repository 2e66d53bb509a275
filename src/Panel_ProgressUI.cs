/*
 * Calls the native bridge's loadShiPing every time this panel is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class Panel_ProgressUI : MonoBehaviour {

    void OnEnable() {
        NativeBridge.Instance.loadShiPing();
    }
}
