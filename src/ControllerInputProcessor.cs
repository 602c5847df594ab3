/*
 * Input System processor for Vector2 controls: it flips y when invertYController is set, then
 * scales by controllerSensitivity/10, so a sensitivity of 10 leaves the value unchanged.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ControllerInputProcessor : InputProcessor<Vector2>
{
    /// <summary>
    /// Registering on load makes the processor available to input bindings.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void Initialize()
    {
        InputSystem.RegisterProcessor<ControllerInputProcessor>();
    }

    public override Vector2 Process(Vector2 value, InputControl control)
    {
        if(SettingsManager.currentSettings.invertYController)
            value.y *= -1;
        value *= SettingsManager.currentSettings.controllerSensitivity/10;
        return value;
    }
}
