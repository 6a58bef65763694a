/// <summary>
/// Seven content layers: background, game, foreground and backdrop, each far or near.
/// </summary>
public enum ContentLayers {
	BackgroundFarLayer,
	BackgroundNearLayer,
	GameLayer,
	ForegroundFarLayer,
	ForegroundNearLayer,
	BackdropFarLayer,
	BackdropNearLayer
}
