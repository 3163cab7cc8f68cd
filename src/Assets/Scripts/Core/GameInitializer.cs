/*
 * Runs once at startup through RuntimeInitializeOnLoadMethod, restoring GlobalData from saved
 * global data when it exists, then applying the notch layout.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameInitializer : MonoBehaviour
{
	[RuntimeInitializeOnLoadMethod]
	static void init()
	{
        if (SaveAndLoader.IsDungeonGlobalDataExist()) {
            GlobalData.Init(SaveAndLoader.LoadGlobalData());
        }

        GlobalData.SetupNotch();        

		MyDebug.Log("XXX:CurrentResolution.x:" + Screen.currentResolution
                                           + ", Screen.width : " + Screen.width);
	}
}
