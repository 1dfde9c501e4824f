/// <summary>
/// A value held by reference (GameStateManager.GamePaused); nothing watches it for changes.
/// </summary>
public class Observable<T>
{
	public T Value { get; set; }

	public Observable(T value)
	{
		Value = value;
	}
}
