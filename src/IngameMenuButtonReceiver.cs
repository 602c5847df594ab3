/*
 * Passes input-system messages on to whichever of the in-game, main and end menus are assigned,
 * skipping unassigned ones, and sets the cursor from the device in use while the game is paused.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class IngameMenuButtonReceiver : MonoBehaviour{
    #pragma warning disable 0649
    
    [SerializeField] private IngameMenu ingameMenu;
    [SerializeField] private Menu mainMenu;
    [SerializeField] private MenuGameEnded endMenu;
    
    #pragma warning restore 0649
    
    public void OnMenuButton(InputValue input){
        ingameMenu?.MenuButton();
        mainMenu?.MenuButton();
    }
    
    public void OnMenuBackButton(InputValue input){
        // Passing true lets the back input close submenus or unpause, but never open the pause
        // menu.
        ingameMenu?.MenuButton(true);
        mainMenu?.MenuButton();
    }

    public void OnGamepadANY(InputValue input){
        ingameMenu?.OnGamepadANY();
        mainMenu?.OnGamepadANY();
        endMenu?.OnGamepadANY();

        if (IngameMenu.IsPaused){
            // Gamepad or keyboard input hides the cursor while paused; OnMouseANY shows it again.
            Cursor.lockState = CursorLockMode.Confined;
            Cursor.visible = false;
        }
    }
    
    public void OnMouseANY(InputValue input){
        // Clearing focus on mouse input lets the next gamepad press select a default button again.
        EventSystem.current.SetSelectedGameObject(null);
        
        if (IngameMenu.IsPaused){
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        
        endMenu?.OnMouseANY();
    }

    public void OnKeyboardANY(InputValue input){
        OnGamepadANY(input); // Same functionality
    }
}
