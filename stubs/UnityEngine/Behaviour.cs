// Stand-in for Unity's UnityEngine.Behaviour: a component that can be enabled; a MonoBehaviour gets OnEnable/OnDisable.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool enabledField = true;

		public bool enabled
		{
			get => enabledField;
			set
			{
				if (enabledField == value)
					return;
				enabledField = value;
				(this as MonoBehaviour)?.Refresh();
			}
		}
	}
}
