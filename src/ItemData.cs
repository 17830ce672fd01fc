/*
 * Parses one item's balance JSON into read-only properties plus an array of per-level records that
 * GetInfoByLevel serves by index. Init fills the common fields and levels for every type, then
 * reads the rune-only fields; GetId exposes the parsed id to the storage interface.
 */
using System;
using SimpleJson;
using UnityEngine;

/// <summary>
/// Balance entry for one item; only runes load past the basic fields and levels, other types keep
/// defaults.
/// </summary>
public class ItemData : IDataStorageObject
{
	private int id;

	public string name { get; private set; }

	public string sprite { get; private set; }

	public string icon { get; private set; }

	public ItemType type { get; private set; }

	public ItemQuality quality { get; private set; }

	public TimeSpan runeLifeTime { get; private set; }

	public string description { get; private set; }

	public int workshopLevel { get; private set; }

	public int order { get; private set; }

	public string AnalyticsKey { get; private set; }

	private ItemLevelData[] levels;

	public string[] vFxCache;

	public bool Init(JsonObject info)
	{
		id = info.Get<int>("id");
		name = info.Get<string>("name");
		AnalyticsKey = info.Get<string>("analyticsKey");
		description = info.Get<string>("description");
		// Type strings are matched exactly and case-sensitively; anything else, including a
		// different casing, becomes ItemType.Unknown.
		switch (info.Get<string>("type"))
		{
		case "weapon":
			type = ItemType.Weapon;
			break;
		case "shield":
			type = ItemType.Shield;
			break;
		case "armor":
			type = ItemType.Armor;
			break;
		case "rune":
			type = ItemType.Rune;
			break;
		default:
			type = ItemType.Unknown;
			break;
		}
		JsonArray jsonArray = info.Get<JsonArray>("levels");
		// Array position doubles as the level number, so the first JSON entry is level 0.
		levels = new ItemLevelData[jsonArray.Count];
		for (int i = 0; i < jsonArray.Count; i++)
		{
			levels[i] = new ItemLevelData((JsonObject)jsonArray[i]);
		}
		// Non-rune items stop here, so order, sprite, icon and lifetime stay unset.
		if (type != ItemType.Rune)
		{
			return true;
		}
		order = info.Get<int>("inventoryOrder");
		sprite = info.Get<string>("sprite");
		icon = info.Get<string>("icon");
		runeLifeTime = TimeSpan.FromDays(info.Get<int>("lifetimeDays"));
		if (info.ContainsKey("workshopLevel"))
		{
			workshopLevel = info.Get<int>("workshopLevel");
		}
		else
		{
			// -1 marks a rune that has no workshopLevel key.
			workshopLevel = -1;
		}
		if (info.ContainsKey("vFxCache"))
		{
			JsonArray vFxArray = (JsonArray)info["vFxCache"];
			vFxCache = new string[vFxArray.Count];
			for (int j = 0; j < vFxArray.Count; j++)
			{
				vFxCache[j] = SimpleJsonExtensions.ParseString(vFxArray[j]);
			}
		}
		else
		{
			// Null, not an empty array, signals that no vFxCache key was present.
			vFxCache = null;
		}
		return true;
	}

	public int GetId()
	{
		return id;
	}

	/// <summary>
	/// Returns null both for an item whose levels were never loaded and for an out-of-range level;
	/// with three levels, index 3 or -1 gives null.
	/// </summary>
	public ItemLevelData GetInfoByLevel(int level)
	{
		if (levels == null)
		{
			return null;
		}
		if (level >= 0 && level < levels.Length)
		{
			return levels[level];
		}
		return null;
	}
}
