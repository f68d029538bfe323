/*
 * Names the matchmaking choices: random, by room properties, or by SQL.
 */
namespace weldetro
{
	public enum MatchmakingType
	{
		Random,
		RoomProperties,
		Sql
	}
}
