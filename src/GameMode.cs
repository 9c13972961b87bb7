/// <summary>
/// The play modes; the host picks one from its first argument.
/// </summary>
public enum GameMode
{
    Normal,
    Daily,
    Fetched
}
