/*
 * Reads level data from JSON files under Resources beside the app and caches each parsed table by
 * name. The constructor loads the packs table into Pack entries. Their counts give the total
 * number of levels and map a global level number to its pack. Single levels are fetched by 1-based
 * id from a named table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalbeVex.Public;
using SimpleJSON;
using UnityEngine;

public class LevelMgr
{
    public class Pack
    {
        public string title;
        public Vector2 size;
        public int count;
    }

    public List<Pack> packs = new List<Pack>();
    private readonly Dictionary<string, JSONNode> tables = new Dictionary<string, JSONNode>();

    public LevelMgr()
    {
        JSONNode json = Load("packs");
        for (int i = 0; i < json.Count; i++)
        {
            int size = json[i]["size"].AsInt;
            packs.Add(new Pack { title = json[i]["title"].Value, size = new Vector2(size, size), count = json[i]["count"].AsInt });
        }
    }

    public int levelCount => packs.Sum(p => p.count);

    /// <summary>
    /// Example: a daily table of 10 levels on day 45 of the year gives 45 % 10 + 1 = 6.
    /// </summary>
    public int CurrentDailyLevel => DateTime.Today.DayOfYear % Load("levels_daily").Count + 1;

    private JSONNode Load(string table)
    {
        if (!tables.ContainsKey(table))
        {
            tables[table] = JSONNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", table + ".json")));
        }
        return tables[table];
    }

    public JSONNode GetLevelInfo(string table, int id)
    {
        // Ids start at 1, so id 1 is element 0.
        return Load(table)[id - 1];
    }

    // The pack that holds a level, counted from 1.
    public int ConvertToPack(int level)
    {
        int next = 1;
        for (int i = 0; i < packs.Count; i++)
        {
            next += packs[i].count;
            // Example with pack counts 5 and 10: level 5 gives pack 1, level 6 gives pack 2, and
            // anything past 15 falls through to the last pack.
            if (level < next)
                return i + 1;
        }
        return packs.Count;
    }

    public string GetMainLevelTitle(int pack)
    {
        return packs[pack - 1].title;
    }

    public string GetSpecialMainLevelTitle(string tag, int pack)
    {
        // The localized text wins; a null from GetText falls back to the pack's own title.
        return AY_Localization.GetText(tag + pack) ?? GetMainLevelTitle(pack);
    }

    // The share of players who solved the level, kept with the level.
    public float SolvePercentGet(int level)
    {
        return GetLevelInfo("levels", level)["rate"].AsFloat;
    }
}
