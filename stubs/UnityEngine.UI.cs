// Stand-in for the Unity engine's UI parts (UnityEngine.UI) that src/ calls: an image that holds
// a sprite, and a button whose press the host triggers with onClick.Invoke().
using System;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
    }

    public class Button : Component
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            private Action listeners;

            public void AddListener(Action call)
            {
                listeners += call;
            }

            public void RemoveAllListeners()
            {
                listeners = null;
            }

            public void Invoke()
            {
                listeners?.Invoke();
            }
        }
    }
}
