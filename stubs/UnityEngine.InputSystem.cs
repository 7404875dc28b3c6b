// Stand-in for Unity's Input System package (UnityEngine.InputSystem): an actions asset read from
// its JSON form, and actions whose performed and canceled events the host raises in place of a
// device. No device is read. Not the real package.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions { get; set; }
    }

    public class InputActionAsset : ScriptableObject
    {
        private readonly Dictionary<string, InputAction> _actions =
            new Dictionary<string, InputAction>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads every map's actions by name.
        /// </summary>
        public static InputActionAsset FromJson(string json)
        {
            var asset = new InputActionAsset();
            using var document = JsonDocument.Parse(json);
            foreach (var map in document.RootElement.GetProperty("maps").EnumerateArray())
            foreach (var action in map.GetProperty("actions").EnumerateArray())
            {
                asset._actions[action.GetProperty("name").GetString()] = new InputAction();
            }
            return asset;
        }

        public void Enable()
        {
            foreach (var action in _actions.Values) action.Enable();
        }

        public InputAction this[string actionNameOrId] => _actions.TryGetValue(actionNameOrId, out var action)
            ? action
            : throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}'");
    }

    public class InputAction
    {
        public bool enabled { get; private set; }
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable() => enabled = true;

        /// <summary>
        /// The host's device: performs the enabled action with a value.
        /// </summary>
        public void Perform(object value)
        {
            if (enabled) performed?.Invoke(new CallbackContext(value));
        }

        /// <summary>
        /// The host's device: cancels the enabled action with a value.
        /// </summary>
        public void Cancel(object value)
        {
            if (enabled) canceled?.Invoke(new CallbackContext(value));
        }

        public struct CallbackContext
        {
            private readonly object _value;

            internal CallbackContext(object value)
            {
                _value = value;
            }

            public T ReadValue<T>() where T : struct => _value is T value ? value : default;
        }
    }
}
