// Stand-in for Google Analytics for Unity's HitBuilder<T>: the fluent base of the hit builders; each setter returns
// the builder. The stand-in keeps the values to write them to the log.
using System.Collections.Generic;

public abstract class HitBuilder<T> where T : HitBuilder<T>
{
	readonly List<string> values = new List<string>();

	protected T Set(string name, object value)
	{
		values.Add(name + "=" + value);
		return (T)this;
	}

	public T SetCustomDimension(int index, string value)
	{
		return Set("cd" + index, value);
	}

	public T SetCustomMetric(int index, string value)
	{
		return Set("cm" + index, value);
	}

	public override string ToString()
	{
		return string.Join(", ", values);
	}
}
