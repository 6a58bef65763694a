/// <summary>
/// Identifiers for the hints that can be shown, from the introduction through the final hint.
/// </summary>
public enum Hint {
	LightFire,
	PromoteBeggar,
	BuyBow,
	BuyHammer,
	Run,
	BuildWall,
	WaitForWall,
	Introduction,
	FinalHint,
	Move,
	SkipIntro
}
