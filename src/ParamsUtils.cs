using System.Collections.Generic;

public static class ParamsUtils
{
    // Defaults of the "gameparams" section, used until the server sends its own values.
    private static readonly Dictionary<string, object> defaults = new Dictionary<string, object>
    {
        { "tutorial_levels", "1" },
        { "level_size_prompt", "2-3" },
    };

    public static T GetDefault<T>(string key)
    {
        return (T)defaults[key];
    }
}
