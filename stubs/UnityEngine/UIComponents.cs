// Stand-in for Unity's engine: the UI components (UnityEngine.UI: Graphic, Text, Image, RawImage, Selectable,
// Button, Slider, Toggle, InputField, SpriteState) and CanvasGroup. Nothing is
// drawn: each component keeps its state and raises its events as Unity's does.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public partial class CanvasGroup : Behaviour
	{
		private float m_Alpha = 1f;
		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}
}

namespace UnityEngine.UI
{
	public abstract partial class Graphic : UIBehaviour
	{
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private bool m_RaycastTarget = true;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
		public Material material { get; set; }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public virtual Texture mainTexture { get { return null; } }

		/// <summary>Sizes the RectTransform to the graphic's content in pixels.</summary>
		public virtual void SetNativeSize() { }

		protected void SetSize(float w, float h)
		{
			RectTransform rt = rectTransform;
			if (rt == null) return;
			rt.anchorMax = rt.anchorMin;
			rt.sizeDelta = new Vector2(w, h);
		}
	}

	public abstract partial class MaskableGraphic : Graphic
	{
		public bool maskable { get; set; } = true;
	}

	public partial class Text : MaskableGraphic
	{
		[SerializeField] private string m_Text = string.Empty;
		public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
	}

	public partial class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }

		private float m_FillAmount = 1f;

		public Sprite sprite { get; set; }
		/// <summary>Shown instead of <see cref="sprite"/> when set (a button's state sprite).</summary>
		public Sprite overrideSprite { get { return m_Override != null ? m_Override : sprite; } set { m_Override = value; } }
		private Sprite m_Override;
		public Type type { get; set; }
		public bool preserveAspect { get; set; }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
		public override Texture mainTexture { get { return overrideSprite != null ? overrideSprite.texture : null; } }

		/// <summary>Canvas units per sprite pixel: the sprite's pixels per unit over the canvas's 100.</summary>
		public float pixelsPerUnit { get { return overrideSprite != null ? overrideSprite.pixelsPerUnit / 100f : 1f; } }

		public override void SetNativeSize()
		{
			Sprite s = overrideSprite;
			if (s == null) return;
			SetSize(s.rect.width / pixelsPerUnit, s.rect.height / pixelsPerUnit);
		}
	}

	public partial class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
		public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public override Texture mainTexture { get { return texture; } }

		public override void SetNativeSize()
		{
			if (texture == null) return;
			SetSize(Mathf.Round(texture.width * uvRect.width), Mathf.Round(texture.height * uvRect.height));
		}
	}

	[Serializable]
	public struct SpriteState
	{
		public Sprite highlightedSprite { get; set; }
		public Sprite pressedSprite { get; set; }
		public Sprite disabledSprite { get; set; }
	}

	/// <summary>A control that is interactable only when it and every CanvasGroup above it allow it. With the
	/// SpriteSwap transition its image shows the disabled sprite while not interactable.</summary>
	public partial class Selectable : UIBehaviour
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }

		[SerializeField] private bool m_Interactable = true;
		[SerializeField] private SpriteState m_SpriteState;

		[SerializeField] private Graphic m_TargetGraphic;

		/// <summary>The graphic showing the state; unset, it is the Graphic on the same object (as the editor
		/// assigns when the component is added).</summary>
		public Graphic targetGraphic
		{
			get
			{
				if (m_TargetGraphic == null && gameObject != null) m_TargetGraphic = GetComponent<Graphic>();
				return m_TargetGraphic;
			}
			set { m_TargetGraphic = value; }
		}
		public Transition transition { get; set; } = Transition.ColorTint;

		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }

		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				if (m_Interactable == value) return;
				m_Interactable = value;
				EventSystem es = EventSystem.existing;
				if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
				UpdateState();
			}
		}

		public SpriteState spriteState { get { return m_SpriteState; } set { m_SpriteState = value; UpdateState(); } }

		/// <summary>Interactable and not blocked by a parent CanvasGroup.</summary>
		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				CanvasGroup group = t.GetComponent<CanvasGroup>();
				if (group != null && group.enabled)
				{
					if (!group.interactable) return false;
					if (group.ignoreParentGroups) break;
				}
			}
			return true;
		}

		public virtual void Select()
		{
			if (IsActive() && IsInteractable()) EventSystem.current.SetSelectedGameObject(gameObject);
		}

		/// <summary>Shows the image for the current state (SpriteSwap only).</summary>
		protected void UpdateState()
		{
			if (transition != Transition.SpriteSwap || image == null) return;
			image.overrideSprite = IsInteractable() ? null : m_SpriteState.disabledSprite;
		}
	}

	public partial class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		/// <summary>A left click runs onClick when the button is active and interactable.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			Press();
		}

		public virtual void OnSubmit(BaseEventData eventData) { Press(); }

		private void Press()
		{
			if (!IsActive() || !IsInteractable()) return;
			m_OnClick.Invoke();
		}
	}

	public partial class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] private float m_MinValue = 0f;
		[SerializeField] private float m_MaxValue = 1f;
		[SerializeField] private bool m_WholeNumbers;
		[SerializeField] private float m_Value;
		[SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		/// <summary>Changing a bound clamps the value again (raising onValueChanged when it moves).</summary>
		public float minValue { get { return m_MinValue; } set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value); } }
		public float maxValue { get { return m_MaxValue; } set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value); } }
		public bool wholeNumbers { get { return m_WholeNumbers; } set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value); } }

		public virtual float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value); } }

		public float normalizedValue
		{
			get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value); }
			set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
		}

		public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

		protected virtual void Set(float input, bool sendCallback = true)
		{
			float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
			if (m_WholeNumbers) v = Mathf.Round(v);
			if (m_Value == v) return;
			m_Value = v;
			if (sendCallback) m_OnValueChanged.Invoke(v);
		}
	}

	public partial class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] private bool m_IsOn;
		[SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();

		public ToggleEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		/// <summary>Setting a different value raises onValueChanged.</summary>
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				m_OnValueChanged.Invoke(value);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) InternalToggle();
		}

		public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }

		private void InternalToggle()
		{
			if (IsActive() && IsInteractable()) isOn = !isOn;
		}
	}

	public partial class InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[SerializeField] private string m_Text = string.Empty;
		[SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		[SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
		/// <summary>The label showing the text, kept in step with it.</summary>
		public Text textComponent { get; set; }
		/// <summary>0 means no limit.</summary>
		public int characterLimit { get; set; }

		/// <summary>Setting a different text (cut to characterLimit) updates the label and raises onValueChanged.</summary>
		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? string.Empty;
				if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
				if (m_Text == v) return;
				m_Text = v;
				if (textComponent != null) textComponent.text = v;
				m_OnValueChanged.Invoke(v);
			}
		}
	}
}
