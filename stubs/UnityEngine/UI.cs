// Stand-in for the Unity engine's UI (UnityEngine.UI, .Events, .EventSystems): plain components holding what the game
// reads and sets; the device in Device.cs presses and clicks them by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A call set up in the scene: kept with the object (and pointed at the copy when the object is copied).</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        /// <summary>Host side: wires a public method of a scene object the way the scene file would.</summary>
        public void AddPersistentListener(UnityAction call) =>
            m_PersistentCalls.Add(new PersistentCall { target = (Object)call.Target, methodName = call.Method.Name });

        protected void InvokePersistent()
        {
            foreach (var call in m_PersistentCalls.ToList())
                if (call.target) call.target.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null)?.Invoke(call.target, null);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => (listeners ??= new List<UnityAction>()).Add(call);
        public void RemoveListener(UnityAction call) => listeners?.Remove(call);

        public void Invoke()
        {
            foreach (var l in (listeners ?? new List<UnityAction>()).ToList()) l();
            InvokePersistent();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => (listeners ??= new List<UnityAction<T0>>()).Add(call);

        public void Invoke(T0 arg)
        {
            foreach (var l in (listeners ?? new List<UnityAction<T0>>()).ToList()) l(arg);
            // Persistent calls never receive arg here, whereas Unity passes it to dynamic
            // persistent calls.
            InvokePersistent();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; private set; }
        internal static bool pointerOverUI;
        public GameObject currentSelectedGameObject { get; internal set; }
        public bool IsPointerOverGameObject() => pointerOverUI;
        void OnEnable() => current = this;
        void OnDisable() { if (current == this) current = null; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public Sprite overrideSprite;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Animator animator => GetComponent<Animator>();
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && isActiveAndEnabled) onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        /// <summary>
        /// A plain field in this stub: setting it neither clamps it to a range nor raises an event,
        /// as Unity's Slider.value does.
        /// </summary>
        public float value;
    }
}

namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }
}
