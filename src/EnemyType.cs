/// <summary>
/// Enemy kinds: three troll strengths, an ogre and a squid.
/// </summary>
public enum EnemyType {
	TrollWeak,
	TrollMedium,
	TrollTough,
	Ogre,
	Squid
}
