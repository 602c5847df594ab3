/*
 * Forwards input action messages to RumbleManager so it tracks whether the latest input came from
 * a gamepad; the calls are skipped when no manager exists.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class RumbleButtonReceiver : MonoBehaviour
{
    public void OnGamepadANY(InputValue input)
    {
        RumbleManager.Instance?.OnGamepadANY();
    }

    public void OnMouseANY(InputValue input)
    {
        RumbleManager.Instance?.OnNonGamepadANY();
    }

    public void OnKeyboardANY(InputValue input)
    {
        RumbleManager.Instance?.OnNonGamepadANY();
    }
}
