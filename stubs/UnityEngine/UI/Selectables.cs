// Stand-in for Unity's UnityEngine.UI selectables (Selectable, Button, Toggle, InputField, Scrollbar): they keep
// their values and hold the UnityEvents that callers raise; nothing is drawn or clicked by itself.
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

	public class InputField : Selectable
	{
		[Serializable] public class SubmitEvent : UnityEvent<string> { }

		string m_Text = "";

		public Text textComponent;
		public SubmitEvent onEndEdit = new SubmitEvent();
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
			}
		}

		public void ActivateInputField() => isFocused = true;
		public void DeactivateInputField() => isFocused = false;
	}

	public class Scrollbar : Selectable
	{
		float m_Value;

		public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
	}
}
