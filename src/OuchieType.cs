/// <summary>
/// Hit reaction kinds, explicitly numbered from zero to twelve.
/// </summary>
public enum OuchieType 
{
	Argh = 0,
	Bang = 1,
	Critical = 2,
	Fling = 3,
	Fling2 = 4,
	Laugh = 5,
	Ohhouch = 6,
	Ouch = 7,
	Paw = 8,
	Rainbow = 9,
	Scared = 10,
	Sling = 11,
	Smile = 12
}
