/// <summary>
/// Side a level block goes on: any, left, right, or distributed.
/// </summary>
public enum LevelBlockSide {
    Any,
    Left,
    Right,
    Distribute
}
