using System;
using System.Collections.Generic;

// A value that tells its watchers when it changes.
public class Observable<T>
{
	T value;

	public event Action<T> Changed;

	public Observable(T value)
	{
		this.value = value;
	}

	public T Value
	{
		get { return value; }
		set
		{
			if (EqualityComparer<T>.Default.Equals(this.value, value))
			{
				return;
			}
			this.value = value;
			if (Changed != null)
			{
				Changed(value);
			}
		}
	}
}
