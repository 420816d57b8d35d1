/// <summary>
/// Enum of four effect kinds, with explicit values zero through three.
/// </summary>
public enum EffectType
{
	MyTurnEffect = 0,
	EnemyEffect = 1,
	TeachEffect = 2,
	StartBattleEffect =3
}
