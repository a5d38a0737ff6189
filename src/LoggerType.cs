/*
 * Logger kinds with explicit integer values zero to three, where none is zero.
 */
namespace AndroidPrimeDeploy
{
	public enum LoggerType
	{
		none=0,
		phocus=1,
		enigma=2,
		enigmaHyq=3
	}
}
