// Stand-in for Unity's Input System package: PlayerInput sends On<Action> messages to the components
// of its GameObject, processors registered by type, a gamepad that keeps its motor speeds and a
// keyboard whose keys the host presses for a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class InputValue
    {
        readonly object value;
        internal InputValue(object value) => this.value = value;
        public TValue Get<TValue>() where TValue : struct => (TValue)value;
    }

    public class InputControl { }

    public abstract class InputProcessor<TValue> where TValue : struct
    {
        public abstract TValue Process(TValue value, InputControl control);
    }

    public static class InputSystem
    {
        static readonly Dictionary<string, Type> processors = new Dictionary<string, Type>();

        public static void RegisterProcessor<T>() => processors[typeof(T).Name] = typeof(T);

        /// <summary>The host's side: an action's value, run through the named processor, goes to every PlayerInput.</summary>
        public static void SendAction<TValue>(string action, TValue value, string processor = null) where TValue : struct
        {
            if (processor != null)
                value = ((InputProcessor<TValue>)Activator.CreateInstance(processors[processor])).Process(value, new InputControl());
            foreach (PlayerInput input in PlayerInput.all)
                if (input.gameObject.activeInHierarchy) Engine.SendMessage(input.gameObject, "On" + action, new InputValue(value));
        }
    }

    public class PlayerInput : MonoBehaviour
    {
        static readonly List<PlayerInput> active = new List<PlayerInput>();
        public static ReadOnlyArray<PlayerInput> all => new ReadOnlyArray<PlayerInput>(active.ToArray());

        void OnEnable() => active.Add(this);
        void OnDisable() => active.Remove(this);
    }

    public class Gamepad
    {
        /// <summary>
        /// Always returns the same instance in this stub, whereas Unity's Gamepad.current is null
        /// when no gamepad is connected.
        /// </summary>
        public static Gamepad current { get; } = new Gamepad();
        public float lowFrequencyMotorSpeed { get; private set; }
        public float highFrequencyMotorSpeed { get; private set; }

        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            lowFrequencyMotorSpeed = lowFrequency;
            highFrequencyMotorSpeed = highFrequency;
        }
    }

    public class Keyboard
    {
        /// <summary>
        /// Always returns the same instance in this stub, whereas Unity's Keyboard.current is null
        /// when no keyboard is present.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();
        public KeyControl digit1Key { get; } = new KeyControl();

        internal void EndFrame() => digit1Key.wasPressedThisFrame = false;
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        public bool wasPressedThisFrame { get; internal set; }

        /// <summary>The host presses the key for the coming frame.</summary>
        public void Press() => wasPressedThisFrame = true;
    }

    public class KeyControl : ButtonControl { }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IEnumerable<TValue>
    {
        readonly TValue[] array;
        public ReadOnlyArray(TValue[] array) => this.array = array;
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)array).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
