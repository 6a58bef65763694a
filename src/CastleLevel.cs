/// <summary>
/// Six castle levels, from Castle1 to Castle6 in declaration order.
/// </summary>
public enum CastleLevel {
	Castle1,
	Castle2,
	Castle3,
	Castle4,
	Castle5,
	Castle6
}
