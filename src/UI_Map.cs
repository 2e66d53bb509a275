/*
 * On Start, prints a marker line and then calls the native bridge's loadShiPing.
 */
using UnityEngine;

public class UI_Map : MonoBehaviour
{
    void Start()
    {
		print ("=UI_Map=");
	
        NativeBridge.Instance.loadShiPing();
    }
    
}
