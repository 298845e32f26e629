/*
 * Builds a small game world, loads the plug-in into it and prints what it made of the belt: item
 * data, equip effect, recipe, scene lookup, material colour, icon pixels and speed at a walk and
 * at a run. The object holding ObjectDB and ZNetScene stays inactive until the plug-in exists, so
 * their Awake methods run only after it is loaded, and ObjectDB's runs first because it was added
 * first. Everything printed is read back from the belt found under Plugin.PrefabName.
 */
using System;
using System.Linq;
using UnityEngine;
using UsainsBelt;

// Drops alpha and writes each channel's 0-255 value as two upper-case hex digits; 0.2 gives 51,
// written 33.
string Hex(Color c) => "#" + string.Concat(new[] { c.r, c.g, c.b }.Select(x => ((int)Math.Round(x * 255)).ToString("X2")));
GameObject Item(string name) { GameObject g = new GameObject(name); g.AddComponent<ItemDrop>(); return g; }

Texture2D atlas = new Texture2D(8, 8, TextureFormat.RGBA32, false);
// Even indices are dark and odd ones bright, and the row width 8 is even, so the columns
// alternate. Index 36, the sprite's first pixel at (4, 4), is dark and index 37 is bright.
atlas.SetPixels(Enumerable.Range(0, 64).Select(i => i % 2 == 0 ? new Color(.3f, .2f, .1f) : new Color(.95f, .9f, .85f)).ToArray());
GameObject beltStrength = Item("BeltStrength");
beltStrength.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons = new[] { Sprite.Create(atlas, new Rect(4, 4, 4, 4), new Vector2(.5f, .5f), 100) };
Material leather = new Material(); leather.SetColor("_Color", new Color(.45f, .3f, .2f));
// The leather material goes on both renderers, and the belt's colour is later read from the plain
// Renderer.
beltStrength.AddComponent<Renderer>().sharedMaterials = beltStrength.AddComponent<ParticleSystemRenderer>().sharedMaterials = new[] { leather };
GameObject game = new GameObject("_GameMain"); game.SetActive(false);
ObjectDB db = game.AddComponent<ObjectDB>(); db.m_items.AddRange(new[] { beltStrength, Item("ScaleHide"), Item("Eitr") });
Recipe table = ScriptableObject.CreateInstance<Recipe>(); table.m_craftingStation = new GameObject("piece_magetable").AddComponent<CraftingStation>(); db.m_recipes.Add(table);
ZNetScene scene = game.AddComponent<ZNetScene>();

// The plug-in gets its own active object, so its Awake runs at once.
new GameObject("BepInEx").AddComponent<Plugin>();
game.SetActive(true);

GameObject belt = db.m_items.FirstOrDefault(x => x.name == Plugin.PrefabName);
if (!belt) { Console.WriteLine("No belt registered."); return; }
ItemDrop.ItemData.SharedData s = belt.GetComponent<ItemDrop>().m_itemData.m_shared; SE_UsainsBelt fx = (SE_UsainsBelt)s.m_equipStatusEffect;
Console.WriteLine($"Belt: {belt.name}, \"{s.m_name}\", {s.m_itemType}, equip effect {fx.name}");
Console.WriteLine($"Effect: speed bonus {fx.RunBonus}, run stamina {fx.m_runStaminaDrainModifier}, jump stamina {fx.m_jumpStaminaUseModifier}, regeneration x{fx.m_staminaRegenMultiplier}, tooltip \"{fx.m_tooltip}\"");
Recipe r = db.m_recipes.FirstOrDefault(x => x.name == "Recipe_UsainsBelt");
Console.WriteLine(r ? $"Recipe: {r.m_craftingStation.name} level {r.m_minStationLevel}, enabled {r.m_enabled}: {string.Join(", ", r.m_resources.Select(x => x.m_resItem.name + " " + x.m_amount))}" : "Recipe: none");
Console.WriteLine($"ZNetScene names the belt: {scene.GetPrefab(Plugin.PrefabName) == belt}");
Console.WriteLine($"Material colour: belt {Hex(belt.GetComponent<Renderer>().sharedMaterials[0].GetColor("_Color"))}, BeltStrength {Hex(leather.GetColor("_Color"))}");
Color[] before = atlas.GetPixels(), after = s.m_icons[0].texture.GetPixels();
Console.WriteLine($"Icon: {s.m_icons[0].rect.width}x{s.m_icons[0].rect.height} pixels, dark {Hex(before[36])} -> {Hex(after[0])}, bright {Hex(before[37])} -> {Hex(after[1])}");
foreach (bool running in new[] { true, false })
{
    float speed = 4; Character viking = new GameObject("Player").AddComponent<Character>(); viking.m_running = running;
    fx.ModifySpeed(4, ref speed, viking, default); Console.WriteLine($"Speed {(running ? "running" : "walking")} at base 4: {speed}");
}
