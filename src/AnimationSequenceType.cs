/// <summary>
/// Kinds of animation sequence, numbered from zero, with Count following the last real kind.
/// </summary>
public enum AnimationSequenceType
{
	TournamentEnd = 0,
	TourneyWon,
	TourneyLost,
	ChestOpen,
	CardPop,
	Test,
	Count
}
