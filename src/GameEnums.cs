public enum GameMode
{
    Normal,
    Fast,
}

/// <summary>
/// Axis along which a line of tiles scrolls.
/// </summary>
public enum ScrollDir
{
    Horizontal,
    Vertical,
}

public enum SwipeDirection
{
    Left, //左
    Right, //右
    Up, //上
    Down, //下
    /// <summary>
    /// Means no movement, for a touch that did not count as a swipe.
    /// </summary>
    Fixed, //不动
}
