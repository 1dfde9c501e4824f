// Stand-in for Unity's UnityEngine.UI selectables (Selectable, Button, Toggle, InputField, Slider, Scrollbar):
// they keep their values and raise their UnityEvents when a value changes; nothing is drawn or clicked by itself.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct SpriteState
	{
		public Sprite pressedSprite;
	}

	public class Selectable : UIBehaviour
	{
		Graphic m_TargetGraphic;

		public bool interactable = true;
		public SpriteState spriteState;
		// Unset, it is the Graphic on the same object, as the editor wires it when the component is added.
		public Graphic targetGraphic { get => m_TargetGraphic != null ? m_TargetGraphic : (m_TargetGraphic = GetComponent<Graphic>()); set => m_TargetGraphic = value; }
		public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
	}

	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		bool m_IsOn;

		public ToggleEvent onValueChanged = new ToggleEvent();
		public bool isOn
		{
			get => m_IsOn;
			set
			{
				if (m_IsOn == value)
					return;
				m_IsOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class InputField : Selectable
	{
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }

		string m_Text = "";

		public Text textComponent;
		public SubmitEvent onEndEdit = new SubmitEvent();
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public bool isFocused { get; private set; }
		public string text
		{
			get => m_Text;
			set
			{
				value ??= "";
				if (m_Text == value)
					return;
				m_Text = value;
				if (textComponent != null)
					textComponent.text = value;
				onValueChanged.Invoke(value);
			}
		}

		public void ActivateInputField() => isFocused = true;
		public void DeactivateInputField() => isFocused = false;
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		float m_Value;

		public SliderEvent onValueChanged = new SliderEvent();
		public float minValue;
		public float maxValue = 1f;
		public float value
		{
			get => m_Value;
			set
			{
				value = Mathf.Clamp(value, minValue, maxValue);
				if (m_Value == value)
					return;
				m_Value = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Scrollbar : Selectable
	{
		float m_Value;

		public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
	}
}
