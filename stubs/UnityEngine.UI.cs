// Stand-in for Unity's UI package (UnityEngine.UI): a button's click listeners and an image's
// sprite; nothing is drawn. Not the real package.
using System;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            private Action _listeners;

            public void AddListener(Action call) => _listeners += call;

            public void Invoke() => _listeners?.Invoke();
        }
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
    }
}
