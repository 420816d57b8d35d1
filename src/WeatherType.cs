/// <summary>
/// Two weather kinds, numbered from 1, so zero matches neither member.
/// </summary>
public enum WeatherType
{
	enFirePillar = 1,
	enWindPillar = 2,
}
