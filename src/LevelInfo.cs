using System;
using System.Linq;
using System.Text.Json;
using SimpleJSON;

public class LevelInfo
{
    public string[] wordsOrig;
    // The words as the grid spells them, in capitals.
    public string[] words;
    public int mapSize;
    // The grid's letters row by row, the top row first.
    public string map;
    public string trace;

    public void FromJson(JSONNode json)
    {
        JSONNode w = json["words"];
        wordsOrig = Enumerable.Range(0, w.Count).Select(i => w[i].Value).ToArray();
        words = wordsOrig.Select(s => s.ToUpperInvariant()).ToArray();
        map = json["map"].Value.ToUpperInvariant();
        mapSize = (int)Math.Sqrt(map.Length);
        trace = json["trace"].Value;
    }

    public JSONNode ToJson()
    {
        return JSONNode.Parse(JsonSerializer.Serialize(new { words = wordsOrig, map, trace }));
    }
}
