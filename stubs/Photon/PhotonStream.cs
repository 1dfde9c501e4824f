// Stand-in for PUN classic's PhotonStream: the values an observed component writes (owner) or reads (others).
using System.Collections.Generic;

public class PhotonStream
{
	readonly List<object> values;
	int next;

	public PhotonStream(bool write, object[] incoming)
	{
		isWriting = write;
		values = incoming == null ? new List<object>() : new List<object>(incoming);
	}

	public bool isWriting { get; private set; }

	public void SendNext(object obj)
	{
		values.Add(obj);
	}

	public object ReceiveNext()
	{
		return next < values.Count ? values[next++] : null;
	}

	public object[] ToArray()
	{
		return values.ToArray();
	}
}
