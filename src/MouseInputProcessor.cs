/*
 * Turns raw mouse deltas into a per-second look rate. It applies the optional Y inversion and a
 * sensitivity factor from SettingsManager.currentSettings, and replaces infinite or NaN results
 * with zero.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class MouseInputProcessor : InputProcessor<Vector2>
{
    /// <summary>
    /// Registers the processor at load time so input bindings can refer to it.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void Initialize()
    {
        InputSystem.RegisterProcessor<MouseInputProcessor>();
    }

    public override Vector2 Process(Vector2 value, InputControl control)
    {
        if (SettingsManager.currentSettings.invertYMouse)
        {
            value.y *= -1;
        }
        
        // Sensitivity is raised to the fourth power: 0.5 gives 0.0625, 1 leaves the value
        // unchanged.
        value *= Mathf.Pow(SettingsManager.currentSettings.sensitivity, 4f);
        // Dividing by the frame time turns the per-frame delta into a rate. A zero deltaTime
        // produces infinity or NaN, which the check below catches.
        value /= Time.deltaTime;
        
        float sqrMagnitude = Vector2.SqrMagnitude(value);
        
        // A squared magnitude is never negative, so checking for positive infinity and NaN covers
        // every invalid result.
        if (sqrMagnitude == float.PositiveInfinity || float.IsNaN(sqrMagnitude))
        {
            value = Vector2.zero;
        }

        return value;
    }
}
