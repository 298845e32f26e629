/*
 * Runs the plug-in against the stub engine and checks what it registers: the belt and its equip
 * effect, the tinted icon and material, the settings-built recipe, the errors a bad material list
 * gives, and the belt's place in ZNetScene. The constructor sends console output to a writer the
 * tests search for log lines, clears the static instances and builds a fresh BeltStrength. Dispose
 * undoes the Harmony patches under the plug-in's id, restores the console and deletes the settings
 * file. Tests write settings and add the plug-in first, then activate an inactive database so its
 * Awake runs after the plug-in is loaded.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;
using UsainsBelt;
using Xunit;

/// <summary>
/// All tests share the console, the static instances, the graphics device setting, one settings
/// file and the Harmony patches, so they must not run in parallel.
/// </summary>
[CollectionDefinition("host", DisableParallelization = true)] public class HostCollection { }

[Collection("host")]
public class PluginTests : IDisposable
{
    static readonly Color Leather = new(.45f, .3f, .2f), Dark = new(.4f, .2f, .2f), White = new(1, 1, 1), Red = new(1, 0, 0);
    /// <summary>
    /// This is the path the BepInEx stub reads for the plug-in's GUID, and the tests assume
    /// Plugin.Id is that GUID.
    /// </summary>
    static readonly string Cfg = Path.Combine("BepInEx", "config", Plugin.Id + ".cfg");
    readonly StringWriter log = new(); readonly TextWriter console = Console.Out;
    readonly GameObject beltStrength = Item("BeltStrength"); readonly Material leather = new(); readonly Sprite icon;
    ZNetScene scene;

    public PluginTests()
    {
        // Resets the device to Vulkan, because one tint test switches it to Null.
        Console.SetOut(log); ObjectDB.instance = null; ZNetScene.instance = null; SystemInfo.graphicsDeviceType = GraphicsDeviceType.Vulkan;
        // The Renderer sits on a child, so the belt's copy has a particle renderer on itself and a
        // plain renderer below it.
        GameObject model = new GameObject("model"); model.transform.parent = beltStrength.transform;
        leather.SetColor("_Color", Leather); model.AddComponent<Renderer>().sharedMaterials = new[] { leather };
        beltStrength.AddComponent<ParticleSystemRenderer>().sharedMaterials = new[] { leather };
        // The atlas is 4 by 2 and row-major, so the sprite's rect (2, 0, 2, 2) takes columns 2 and
        // 3 of both rows, giving Dark, White, White, Dark.
        Texture2D atlas = new Texture2D(4, 2, TextureFormat.RGBA32, false); atlas.SetPixels(new[] { Red, Red, Dark, White, Red, Red, White, Dark });
        Shared(beltStrength).m_icons = new[] { icon = Sprite.Create(atlas, new Rect(2, 0, 2, 2), new Vector2(.5f, .5f), 100) };
    }
    public void Dispose() { new Harmony(Plugin.Id).UnpatchAll(Plugin.Id); Console.SetOut(console); File.Delete(Cfg); }

    static GameObject Item(string name) { GameObject g = new GameObject(name); g.AddComponent<ItemDrop>(); return g; }
    /// <summary>
    /// Always rewrites the file, empty by default, so one test's settings never reach the next
    /// test.
    /// </summary>
    static void Load(string settings = "") { Directory.CreateDirectory(Path.GetDirectoryName(Cfg)); File.WriteAllText(Cfg, settings); new GameObject("BepInEx").AddComponent<Plugin>(); }
    ObjectDB Db(bool withBelt = true)
    {
        GameObject g = new GameObject("_GameMain"); g.SetActive(false); ObjectDB db = g.AddComponent<ObjectDB>();
        db.m_items.AddRange(new[] { beltStrength, Item("ScaleHide"), Item("Eitr") }.Skip(withBelt ? 0 : 1));
        // A nameless placeholder recipe whose station, piece_magetable, is the only station the
        // database holds.
        Recipe table = ScriptableObject.CreateInstance<Recipe>(); table.m_craftingStation = new GameObject("piece_magetable").AddComponent<CraftingStation>(); db.m_recipes.Add(table);
        return db;
    }
    ObjectDB Loaded(string settings = "") { Load(settings); ObjectDB db = Db(); Wake(db); return db; }
    ZNetScene Scene() { GameObject g = new GameObject("_NetScene"); g.SetActive(false); return scene = g.AddComponent<ZNetScene>(); }
    static void Wake(Component c) => c.gameObject.SetActive(true);
    static GameObject Belt(ObjectDB db) => db.m_items.Single(x => x.name == Plugin.PrefabName);
    static ItemDrop.ItemData.SharedData Shared(GameObject item) => item.GetComponent<ItemDrop>().m_itemData.m_shared;
    /// <summary>
    /// Renderers come back with the object's own components first and its children after, so Last
    /// is the child model's Renderer rather than the particle renderer.
    /// </summary>
    static Color Tint(GameObject belt) => belt.GetComponentsInChildren<Renderer>(true).Last().sharedMaterials[0].GetColor("_Color");
    static Recipe Recipe(ObjectDB db) => db.m_recipes.SingleOrDefault(x => x.name == "Recipe_UsainsBelt");

    [Fact]
    public void LoadingBindsTheSettingsAndPatchesTheGame()
    {
        // 250 percent is expected back as a bonus of 1 and 20 percent as a drain of -0.2, while
        // the jump modifier keeps its -0.5 default.
        ObjectDB db = Loaded("[Balance]\nRunSpeedBonusPercent = 250\nRunStaminaReductionPercent = 20\n[Crafting]\nEnabled = false\nStationLevel = 3\n");
        Assert.Contains("Usain's Belt 0.1.4 playtest build loaded.", log.ToString());
        SE_UsainsBelt effect = (SE_UsainsBelt)Shared(Belt(db)).m_equipStatusEffect;
        Assert.Equal((1f, -.2f, -.5f, false, 3), (effect.RunBonus, effect.m_runStaminaDrainModifier, effect.m_jumpStaminaUseModifier, Recipe(db).m_enabled, Recipe(db).m_minStationLevel));
    }

    [Fact]
    public void TheBeltIsRegisteredOnceAndBeltStrengthIsLeftAsItWas()
    {
        ObjectDB db = Loaded(); GameObject belt = Belt(db); ItemDrop.ItemData data = belt.GetComponent<ItemDrop>().m_itemData; ItemDrop.ItemData.SharedData s = data.m_shared;
        Assert.Equal(("Usain's Belt", ItemDrop.ItemData.ItemType.Utility, 1, 1, "", null, 0f, 0f, belt, 1), (s.m_name, s.m_itemType, s.m_maxStackSize, s.m_maxQuality, s.m_setName, s.m_setStatusEffect, s.m_movementModifier, s.m_armor, data.m_dropPrefab, data.m_stack));
        Assert.Equal((icon, null, Leather), (Shared(beltStrength).m_icons[0], Shared(beltStrength).m_equipStatusEffect, leather.GetColor("_Color")));
        // Copying from a fresh database that has BeltStrength but no belt must still yield the
        // same belt object, not a second one.
        Wake(Scene()); ObjectDB copy = Db(); copy.CopyOtherDB(Db());
        Assert.Same(belt, Belt(copy));
        copy.CopyOtherDB(db);
        // Copying from the loaded database keeps one belt, one effect and two recipes: the
        // placeholder and the belt's recipe.
        Assert.Equal((belt, 1, 2), (Belt(copy), copy.m_StatusEffects.Count, copy.m_recipes.Count));
        // Without BeltStrength the plug-in adds nothing and logs no error.
        Load(); ObjectDB bare = Db(withBelt: false); Wake(bare);
        Assert.Equal((2, 0, 1, false), (bare.m_items.Count, bare.m_StatusEffects.Count, bare.m_recipes.Count, log.ToString().Contains("[Error]")));
    }

    [Fact]
    public void TheFleetFootedEffectSpeedsOnlyARunnerOnLand()
    {
        ObjectDB db = Loaded(); SE_UsainsBelt effect = Assert.IsType<SE_UsainsBelt>(Shared(Belt(db)).m_equipStatusEffect);
        Assert.Equal(("UB_FleetFooted", .1f, -.5f, -.5f, 1.1f, "Running speed: +10%"), (effect.name, effect.RunBonus, effect.m_runStaminaDrainModifier, effect.m_jumpStaminaUseModifier, effect.m_staminaRegenMultiplier, effect.m_tooltip));
        Assert.Equal((effect, Shared(Belt(db)).m_icons[0]), (db.m_StatusEffects.Single(), effect.m_icon));
        float Speed(bool running, bool swimming)
        {
            Character viking = new GameObject("Player").AddComponent<Character>(); viking.m_running = running; viking.m_swimming = swimming; float speed = 4;
            effect.ModifySpeed(4, ref speed, viking, default); return speed;
        }
        // 4 × 1.1 gives 4.4 for a runner on land, and walking or swimming leaves 4.
        Assert.Equal((4.4f, 4f, 4f), (Speed(true, false), Speed(false, false), Speed(true, true)));
    }

    [Fact]
    public void TheBeltAndItsIconAreTintedAndAnUnreadableColourFallsBackToGreen()
    {
        GameObject belt = Belt(Loaded()); Sprite tinted = Shared(belt).m_icons[0]; Color[] pixels = tinted.texture.GetPixels();
        ColorUtility.TryParseHtmlString("#39B85A", out Color green);
        // Only the child model's material is tinted, and the particle renderer keeps leather.
        Assert.Equal((green, leather, 2f, 2f, White, White), (Tint(belt), belt.GetComponent<ParticleSystemRenderer>().sharedMaterials[0], tinted.rect.width, tinted.rect.height, pixels[1], pixels[2]));
        // The two Dark pixels turn greener and darker than Dark, while the white ones stay white.
        Assert.All(new[] { pixels[0], pixels[3] }, p => Assert.True(p.g > p.r && p.g > p.b && p.grayscale < Dark.grayscale));
        SystemInfo.graphicsDeviceType = GraphicsDeviceType.Null; ObjectDB.instance = null;
        // With the Null device and a colour name the stub cannot parse, the belt is expected to
        // take the fixed green (.22, .72, .35) and keep the original icon sprite.
        belt = Belt(Loaded("[Appearance]\nBeltColour = green\n"));
        Assert.Equal((new Color(.22f, .72f, .35f), icon), (Tint(belt), Shared(belt).m_icons[0]));
    }

    [Fact]
    public void TheRecipeIsBuiltFromTheSettings()
    {
        ObjectDB db = Loaded(); Recipe recipe = Recipe(db);
        Assert.Equal((Belt(db), "piece_magetable", true, 1), (recipe.m_item.gameObject, recipe.m_craftingStation.name, recipe.m_enabled, recipe.m_minStationLevel));
        Assert.Equal(new[] { "BeltStrength 1", "ScaleHide 10", "Eitr 5" }, recipe.m_resources.Select(x => x.m_resItem.name + " " + x.m_amount));
    }

    [Theory]
    [InlineData("Materials = Eitr", "Invalid")]
    [InlineData("Materials = Eitr:0", "Invalid")]
    [InlineData("Materials = Wood:1", "Unknown or self-referencing")]
    [InlineData("Materials = UB_UsainsBelt:1", "Unknown or self-referencing")]
    [InlineData("Materials = Eitr:1, Eitr:2", "Duplicate")]
    [InlineData("Station = piece_workbench", null)]
    public void AMalformedMaterialStopsRegistrationAndAnUnknownStationLeavesTheRecipeOut(string setting, string error)
    {
        ObjectDB db = Loaded("[Crafting]\n" + setting + "\n"); Wake(Scene());
        // Each bad list must log the registration failure with its message prefix, while a wrong
        // station logs nothing.
        Assert.Equal(error != null, log.ToString().Contains("[Error] Usain's Belt registration failed: System.InvalidOperationException: " + error));
        // A failure leaves out both the recipe and the belt, while an unknown station drops only
        // the recipe.
        Assert.Equal((null, error == null ? Belt(db) : null), (Recipe(db), scene.GetPrefab(Plugin.PrefabName)));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TheNetworkSceneNamesTheBeltWhicheverWakesFirst(bool sceneFirst)
    {
        Load(); ObjectDB db = Db(); Scene();
        Wake(sceneFirst ? scene : db); Wake(sceneFirst ? db : scene);
        Assert.Same(Belt(db), scene.GetPrefab(Plugin.PrefabName)); Assert.Single(scene.m_prefabs, Belt(db));
    }

    [Fact]
    public void AnotherPrefabUnderTheBeltsHashThrows()
    {
        // A different object under the belt's name already holds its hash when the database wakes.
        Load(); ObjectDB db = Db(); Scene().m_prefabs.Add(new GameObject(Plugin.PrefabName)); Wake(scene);
        // The stub's Wake invokes Awake without wrapping exceptions, so the
        // InvalidOperationException itself reaches Assert.Throws.
        Assert.Throws<InvalidOperationException>(() => Wake(db));
    }
}
