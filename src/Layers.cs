/// <summary>
/// Layer names kept as string constants, so calls like LayerMask.GetMask(Layers.Enemies) share one
/// spelling. Each value equals its field name and has to match a layer name in the Unity project
/// for masks built from it to select anything.
/// </summary>
public class Layers {
	public const string Player = "Player";
	public const string Wildlife = "Wildlife";
	public const string Citizens = "Citizens";
	public const string Beggars = "Beggars";
	public const string Projectiles = "Projectiles";
	public const string CollideWithGround = "CollideWithGround";
  public const string CollideWithObstacles = "CollideWithObstacles";
  public const string CollideWithPlayerObstacles = "CollideWithPlayerObstacles";
	public const string Obstacles = "Obstacles";
	public const string Coins = "Coins";
  public const string Tools = "Tools";
  public const string Payable = "Payable";
  public const string Enemies = "Enemies";
  public const string Debris1 = "Debris1";
  public const string Debris2 = "Debris2";
  public const string NotGrassable = "NotGrassable";
  public const string Flammable = "Flammable";
  public const string NotBuildable = "NotBuildable";
  public const string NotFarmable = "NotFarmable";
  public const string Forest = "Forest";
}
