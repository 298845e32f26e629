/*
 * Adds a belt item cloned from BeltStrength, with its own status effect and recipe, and registers
 * it with the object database and the network scene. Awake binds the config and installs Harmony
 * patches. The patches call Register when the object database wakes or copies another, and when
 * the network scene wakes. Register builds the prefab, effect and recipe once and caches them in
 * fields; later calls only re-add them to the database lists. Network then makes the prefab
 * findable by name hash. Any exception in Register sets failed, which stops all further
 * registration and networking.
 */
namespace UsainsBelt;

using System;
using System.Linq;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

[BepInPlugin(Id, "Usain's Belt", Version)]
public sealed class Plugin : BaseUnityPlugin
{
    public const string Id = "au.quarazo.usainsbelt";
    public const string Version = "0.1.4", PrefabName = "UB_UsainsBelt";
    internal static Plugin Instance;
    /// <summary>
    /// These percentages are read only when Register first builds the effect, so a change needs a
    /// restart.
    /// </summary>
    internal ConfigEntry<float> Speed, RunReduction, JumpReduction, StaminaRecovery;
    ConfigEntry<int> stationLevel; ConfigEntry<bool> craftable; ConfigEntry<string> ingredients, station, beltColour; GameObject root, prefab; SE_UsainsBelt effect;
    Recipe recipe; bool failed;

    void Awake()
    {
        Instance = this;
        Speed = Percent("RunSpeedBonusPercent", 10, 100, "Bonus to running speed only.");
        RunReduction = Percent("RunStaminaReductionPercent", 50, 100, "Reduction in running stamina cost. Adds to other native stamina reductions.");
        JumpReduction = Percent("JumpStaminaReductionPercent", 50, 100, "Reduction in jumping stamina cost. Adds to other native stamina reductions.");
        StaminaRecovery = Percent("StaminaRecoveryBonusPercent", 10, 100, "Bonus to stamina regeneration rate while equipped. Uses native regeneration stacking; does not shorten the delay before recovery. Set 0 to disable.");
        craftable = Config.Bind("Crafting", "Enabled", true, "Enable the conversion recipe. Restart required.");
        ingredients = Config.Bind("Crafting", "Materials", "BeltStrength:1,ScaleHide:10,Eitr:5", "Comma-separated prefab:amount pairs. Consumes the listed items, including Megingjord (BeltStrength). Restart required.");
        station = Config.Bind("Crafting", "Station", "piece_magetable", "Crafting station prefab name. Restart required.");
        stationLevel = Config.Bind("Crafting", "StationLevel", 1, new ConfigDescription("Required crafting station level. Restart required.", new AcceptableValueRange<int>(1, 10)));
        beltColour = Config.Bind("Appearance", "BeltColour", "#39B85A", "HTML colour tint for the cloned belt and inventory icon. Restart required.");
        // Parenting clones under this inactive root keeps them out of the live scene, and
        // DontDestroyOnLoad keeps them across scene loads.
        root = new GameObject("UsainsBelt_Prefabs"); root.SetActive(false); DontDestroyOnLoad(root);
        new Harmony(Id).PatchAll(); Logger.LogInfo("Usain's Belt " + Version + " playtest build loaded.");
    }
    /// <summary>
    /// Each balance value is limited to the range 0..max.
    /// </summary>
    ConfigEntry<float> Percent(string key, float value, float max, string description) => Config.Bind("Balance", key, value, new ConfigDescription(description + " Restart required. Use matching settings on all clients/server.", new AcceptableValueRange<float>(0, max)));

    internal void Register(ObjectDB db)
    {
        if (failed) return;
        try
        {
            if (!prefab)
            {
                GameObject template = db.m_items.FirstOrDefault(x => x && x.name == "BeltStrength");
                // If the template is missing, nothing is built and failed stays unset, so a later
                // call can try again.
                if (!template) return;
                prefab = Instantiate(template, root.transform, false);
                prefab.name = PrefabName;
                ItemDrop drop = prefab.GetComponent<ItemDrop>();
                // The item data is cloned, and then its shared data is shallow-copied through
                // reflection, so the edits below leave the original belt alone. Arrays inside it
                // are still shared, which is why Artwork swaps m_icons for a new array.
                drop.m_itemData = template.GetComponent<ItemDrop>().m_itemData.Clone();
                drop.m_itemData.m_shared = (ItemDrop.ItemData.SharedData)AccessTools.Method(typeof(object), "MemberwiseClone").Invoke(drop.m_itemData.m_shared, null);
                ItemDrop.ItemData.SharedData s = drop.m_itemData.m_shared;
                s.m_name = "Usain's Belt"; s.m_description = "For the Viking who is already halfway home. A fleet-footed belt that makes running and jumping less tiring and helps you catch your breath.";
                s.m_itemType = ItemDrop.ItemData.ItemType.Utility; s.m_maxStackSize = 1; s.m_maxQuality = 1; s.m_value = 0;
                // This clears the template's set bonus, movement penalty and armour.
                s.m_setName = ""; s.m_setStatusEffect = null; s.m_movementModifier = 0; s.m_armor = 0; s.m_armorPerLevel = 0;
                effect = ScriptableObject.CreateInstance<SE_UsainsBelt>(); effect.name = "UB_FleetFooted"; effect.m_name = "Usain's Belt";
                // With the defaults this gives RunBonus 0.1, run and jump drain modifiers of -0.5,
                // and a regeneration multiplier of 1.1.
                effect.RunBonus = Speed.Value / 100f;
                effect.m_runStaminaDrainModifier = -RunReduction.Value / 100f;
                effect.m_jumpStaminaUseModifier = -JumpReduction.Value / 100f;
                effect.m_staminaRegenMultiplier = 1 + StaminaRecovery.Value / 100f;
                effect.m_tooltip = "Running speed: +" + Speed.Value.ToString("0.#") + "%";
                s.m_equipStatusEffect = effect;
                // The drop prefab points at the clone so that dropping the item spawns this belt
                // and not the template.
                drop.m_itemData.m_dropPrefab = prefab;
                drop.m_itemData.m_stack = 1;
                // An unparsable colour falls back to roughly the default #39B85A.
                if (!ColorUtility.TryParseHtmlString(beltColour.Value, out Color tint)) tint = new Color(.22f, .72f, .35f);
                Artwork.Apply(prefab, drop, tint);
                // This is read after Artwork so that the effect shows the tinted icon when one was
                // made.
                effect.m_icon = s.m_icons[0];
                prefab.SetActive(true);
            }
            // The Contains checks keep repeated calls from adding duplicate entries.
            if (!db.m_items.Contains(prefab)) db.m_items.Add(prefab);
            if (!db.m_StatusEffects.Contains(effect)) db.m_StatusEffects.Add(effect);
            if (!recipe)
            {
                // The station is found through existing recipes and matched by name. If none
                // matches yet, the recipe is left unbuilt and tried again on the next call.
                CraftingStation table = db.m_recipes.Where(x => x && x.m_craftingStation).Select(x => x.m_craftingStation).FirstOrDefault(x => x.name == station.Value);
                if (!table) return;
                List<Piece.Requirement> requirements = new List<Piece.Requirement>();
                foreach (string raw in ingredients.Value.Split(','))
                {
                    string[] pair = raw.Trim().Split(':');
                    // "ScaleHide:10" splits into a name and an amount from 1 to 10000. Anything
                    // else throws, which the catch turns into failed.
                    if (pair.Length != 2 || !int.TryParse(pair[1], out int amount) || amount < 1 || amount > 10000) throw new InvalidOperationException("Invalid crafting material: " + raw);
                    GameObject item = db.m_items.FirstOrDefault(x => x && x.name == pair[0].Trim());
                    if (!item || item == prefab) throw new InvalidOperationException("Unknown or self-referencing crafting material: " + raw);
                    if (requirements.Any(x => x.m_resItem == item.GetComponent<ItemDrop>())) throw new InvalidOperationException("Duplicate crafting material: " + raw);
                    requirements.Add(new Piece.Requirement { m_resItem = item.GetComponent<ItemDrop>(), m_amount = amount, m_amountPerLevel = 0, m_recover = false });
                }
                recipe = ScriptableObject.CreateInstance<Recipe>(); recipe.name = "Recipe_UsainsBelt";
                // When crafting is disabled, the recipe is still built and added, but with
                // m_enabled false.
                recipe.m_item = prefab.GetComponent<ItemDrop>(); recipe.m_amount = 1; recipe.m_enabled = craftable.Value; recipe.m_craftingStation = table; recipe.m_minStationLevel = stationLevel.Value;
                recipe.m_resources = requirements.ToArray();
            }
            if (!db.m_recipes.Contains(recipe)) db.m_recipes.Add(recipe);
        }
        catch (Exception ex) { failed = true; Logger.LogError("Usain's Belt registration failed: " + ex); }
    }

    internal void Network(ZNetScene scene)
    {
        if (!scene || !prefab || failed) return;
        // Prefabs are looked up by the stable hash of their name, so the clone must be in this
        // dictionary as well as in m_prefabs.
        Dictionary<int, GameObject> named = (Dictionary<int, GameObject>)AccessTools.Field(typeof(ZNetScene), "m_namedPrefabs").GetValue(scene);
        int hash = PrefabName.GetStableHashCode();
        // A different prefab already stored under the same hash throws instead of being
        // overwritten.
        if (named.TryGetValue(hash, out GameObject existing) && existing != prefab) throw new InvalidOperationException("Usain's Belt prefab hash collision.");
        if (!scene.m_prefabs.Contains(prefab)) scene.m_prefabs.Add(prefab);
        named[hash] = prefab;
    }

    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    static class DB { static void Prefix(ObjectDB __instance) => Instance.Register(__instance); static void Postfix() => Instance.Network(ZNetScene.instance); }
    [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
    static class Copy
    {
        /// <summary>
        /// After another database is copied in, the item is registered again, UpdateRegisters is
        /// called through reflection, and the prefab is networked again.
        /// </summary>
        static void Postfix(ObjectDB __instance) { Instance.Register(__instance); AccessTools.Method(typeof(ObjectDB), "UpdateRegisters").Invoke(__instance, null); Instance.Network(ZNetScene.instance); }
    }

    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    static class NetworkInit
    {
        static void Prefix(ZNetScene __instance)
        {
            if (ObjectDB.instance) Instance.Register(ObjectDB.instance);
            // The prefab goes into m_prefabs before ZNetScene.Awake runs, and the postfix then
            // adds its hash entry.
            if (Instance.prefab && !Instance.failed && !__instance.m_prefabs.Contains(Instance.prefab)) __instance.m_prefabs.Add(Instance.prefab);
        }
        static void Postfix(ZNetScene __instance) => Instance.Network(__instance);
    }
}

/// <summary>
/// While running and not swimming, the wearer's speed rises by RunBonus times the base speed: a
/// base of 7 with 0.1 adds 0.7, stacking with other changes to speed.
/// </summary>
public sealed class SE_UsainsBelt : SE_Stats
{
    public float RunBonus;
    public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
    { if (character && character.IsRunning() && !character.IsSwimming()) speed += baseSpeed * RunBonus; }
}
