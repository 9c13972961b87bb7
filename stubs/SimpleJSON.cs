// Stand-in for SimpleJSON: a thin wrapper over System.Text.Json.Nodes with the members the game calls.
using System.Text.Json.Nodes;

namespace SimpleJSON;

public class JSONNode
{
    private readonly JsonNode node;

    public JSONNode()
    {
    }

    private JSONNode(JsonNode node) => this.node = node;

    public static JSONNode Parse(string json) => new JSONNode(JsonNode.Parse(json));

    public JSONNode this[string key] => new JSONNode((node as JsonObject)?[key]);
    public JSONNode this[int index] => new JSONNode(index < Count ? node.AsArray()[index] : null);
    public int Count => (node as JsonArray)?.Count ?? (node as JsonObject)?.Count ?? 0;
    public string Value => node is JsonValue ? node.ToString() : string.Empty;
    public int AsInt => (int)AsFloat;
    /// <summary>
    /// A number written as a JSON string gives 0 here, where SimpleJSON parses the text.
    /// </summary>
    public float AsFloat => node is JsonValue v && v.TryGetValue(out double d) ? (float)d : 0f;

    public override string ToString() => node?.ToJsonString() ?? string.Empty;
}
