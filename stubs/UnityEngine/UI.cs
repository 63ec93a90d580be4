// Stand-in for the game engine (UnityEngine): events and the UI components. Layout is not computed;
// the values set are kept so they can be read back.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        /// <summary>
        /// Only listeners added in code run; Unity also invokes persistent listeners set up in the
        /// inspector, which this class cannot hold.
        /// </summary>
        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToArray()) listener();
        }
    }
}

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter
    }

    public class Canvas : Behaviour
    {
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas canvas = t.gameObject.GetComponent<Canvas>();
                    if (canvas) root = canvas;
                }
                return root;
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public Material material;
        public bool raycastTarget = true;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public Type type;
        public bool preserveAspect;
        public float pixelsPerUnitMultiplier = 1f;

        public enum Type
        {
            Simple,
            Sliced
        }
    }

    [Serializable]
    public struct ColorBlock
    {
        public float colorMultiplier;
    }

    [Serializable]
    public struct Navigation
    {
        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;

        public enum Mode
        {
            None = 0,
            Automatic = 3,
            Explicit = 4
        }
    }

    public class Selectable : MonoBehaviour
    {
        /// <summary>
        /// ColorBlock here holds only the multiplier; Unity's also carries the state tint colours
        /// and the fade duration.
        /// </summary>
        public ColorBlock colors = new ColorBlock { colorMultiplier = 1f };
        public bool interactable = true;
        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };
        public Graphic targetGraphic;
        public Transition transition = Transition.ColorTint;

        public enum Transition
        {
            None,
            ColorTint
        }
    }

    public class Button : Selectable
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }
    }

    public class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout;
        public float minWidth = -1f;
        public float minHeight = -1f;
        public float preferredWidth = -1f;
        public float preferredHeight = -1f;
        public float flexibleHeight = -1f;
    }

    public class LayoutGroup : MonoBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;
    }

    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childControlWidth;
        public bool childControlHeight;
        public bool childForceExpandWidth = true;
        public bool childForceExpandHeight = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100f, 100f);
        public Vector2 spacing;
        public Constraint constraint;
        public int constraintCount = 2;
        public Corner startCorner;
        public Axis startAxis;

        public enum Constraint
        {
            Flexible,
            FixedColumnCount
        }

        public enum Corner
        {
            UpperLeft
        }

        public enum Axis
        {
            Horizontal
        }
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public FitMode horizontalFit;
        public FitMode verticalFit;

        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }
    }
}
