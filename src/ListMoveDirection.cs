namespace PeldeVia
{
    /// <summary>
    /// リストを移動する方向
    /// </summary>
    public enum ListMoveDirection
    {
        Left,
        Right
    }
}
