// Stand-in for Valheim's own types: only the members the plug-in, its example and tests call.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();
    public class ItemData
    {
        public SharedData m_shared = new(); public GameObject m_dropPrefab; public int m_stack;
        public ItemData Clone() => (ItemData)MemberwiseClone();
        public enum ItemType { Utility }
        public class SharedData
        {
            public string m_name, m_description, m_setName; public ItemType m_itemType; public int m_maxStackSize, m_maxQuality, m_value;
            public float m_movementModifier, m_armor, m_armorPerLevel; public StatusEffect m_setStatusEffect, m_equipStatusEffect; public Sprite[] m_icons;
        }
    }
}
public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new(); public List<Recipe> m_recipes = new(); public List<StatusEffect> m_StatusEffects = new();
    void Awake() { instance = this; UpdateRegisters(); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other) { m_items = new(other.m_items); m_recipes = new(other.m_recipes); m_StatusEffects = new(other.m_StatusEffects); UpdateRegisters(); }
    /// <summary>
    /// Empty in this stub, so none of the game's lookup tables are rebuilt.
    /// </summary>
    void UpdateRegisters() { }
}
public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new(); readonly Dictionary<int, GameObject> m_namedPrefabs = new();
    void Awake() { instance = this; foreach (GameObject prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab; }
    public GameObject GetPrefab(string name) => m_namedPrefabs.GetValueOrDefault(name.GetStableHashCode());
}
public class Recipe : ScriptableObject { public ItemDrop m_item; public int m_amount, m_minStationLevel; public bool m_enabled; public CraftingStation m_craftingStation; public Piece.Requirement[] m_resources; }
public class StatusEffect : ScriptableObject { public string m_name, m_tooltip; public Sprite m_icon; }
public class SE_Stats : StatusEffect { public float m_runStaminaDrainModifier, m_jumpStaminaUseModifier, m_staminaRegenMultiplier; public virtual void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir) { } }
public class Character : MonoBehaviour { public bool m_running, m_swimming; public bool IsRunning() => m_running; public bool IsSwimming() => m_swimming; }
public class CraftingStation : MonoBehaviour { }
public class Piece : MonoBehaviour { public class Requirement { public ItemDrop m_resItem; public int m_amount, m_amountPerLevel; public bool m_recover; } }
/// <summary>
/// The game's version hashes alternate characters into two values, so hashes here differ from
/// in-game ones.
/// </summary>
public static class StringExtensionMethods { public static int GetStableHashCode(this string text) { unchecked { int hash = 5381; foreach (char c in text) hash = hash * 33 ^ c; return hash; } } }
