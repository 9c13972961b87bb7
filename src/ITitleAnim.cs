/// <summary>
/// Implemented by TitleSizeAnim, which scales the title to its text length.
/// </summary>
public interface ITitleAnim
{
    void AnimWithSize();
}
