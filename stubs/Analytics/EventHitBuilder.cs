// Stand-in for Google Analytics for Unity's EventHitBuilder: an event hit.
public class EventHitBuilder : HitBuilder<EventHitBuilder>
{
	public EventHitBuilder SetEventCategory(string eventCategory) { return Set("category", eventCategory); }
	public EventHitBuilder SetEventAction(string eventAction) { return Set("action", eventAction); }
	public EventHitBuilder SetEventLabel(string eventLabel) { return Set("label", eventLabel); }
	public EventHitBuilder SetEventValue(long eventValue) { return Set("value", eventValue); }
}
