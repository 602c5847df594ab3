/*
 * Maps an integer from a UI control to the static GameManager.Mode: 1, 2 and 3 choose
 * all-you-can-eat, do-not-starve and speedrun; any other value is only logged and leaves the mode
 * unchanged.
 */
using UnityEngine;

public class PlayPanelModeSelector : MonoBehaviour{
    public void SetPlayMode(int gamemode){
        switch (gamemode){
            case 1:
                GameManager.Mode = GameManager.GameMode.ALL_YOU_CAN_EAT;
                break;
            case 2:
                GameManager.Mode = GameManager.GameMode.DO_NOT_STARVE;
                break;
            case 3:
                GameManager.Mode = GameManager.GameMode.SPEEDRUN;
                break;
            default:
                Debug.Log("SetPlayMode unknown gamemode " + gamemode);
                break;
        }
    }
}
