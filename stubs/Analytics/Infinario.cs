// Stand-in for the Infinario SDK's Infinario.Infinario: src only declares a field of it and calls nothing.
namespace Infinario
{
	public class Infinario
	{
	}
}
