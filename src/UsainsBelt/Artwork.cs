/*
 * Recolours a cloned item prefab and rebuilds its inventory icon in a chosen tint. Apply first
 * gives every non-particle renderer its own copies of its materials and sets their colour
 * properties. When a graphics device exists, it copies the first icon sprite's texture through a
 * temporary render target so the pixels can be read back. IconRaster.Extract then rebuilds the
 * sprite's own rectangle from its mesh. Darker pixels are recoloured and saved as a new sprite,
 * and the previously active render target is restored in the finally block.
 */
namespace UsainsBelt;
using UnityEngine;
using UnityEngine.Rendering;
internal static class Artwork
{
    /// <summary>
    /// Apply replaces m_icons on the drop's shared data, so the caller must have cloned that data
    /// first, or the template item's icon would change too.
    /// </summary>
    internal static void Apply(GameObject prefab, ItemDrop drop, Color tint)
    {
        foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
        {
            // Particle renderers are left with their original, untinted materials.
            if (renderer is ParticleSystemRenderer) continue;
            Material[] materials = renderer.sharedMaterials;
            for (int i = 0; i < materials.Length; i++)
                if (materials[i])
                {
                    // Copying each material keeps the tint from reaching the template and anything
                    // else that uses the same material asset; null slots stay null.
                    materials[i] = new Material(materials[i]);
                    if (materials[i].HasProperty("_Color")) materials[i].SetColor("_Color", tint);
                    if (materials[i].HasProperty("_BaseColor")) materials[i].SetColor("_BaseColor", tint);
                }
            // sharedMaterials hands back a copy of the array, so the edited array must be assigned
            // back to take effect.
            renderer.sharedMaterials = materials;
        }
        // With no graphics device, as on a headless server, no blit is possible, so the original
        // icon is kept while the meshes are still tinted.
        if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null) return;
        Sprite icon = drop.m_itemData.m_shared.m_icons[0];
        Texture2D source = icon.texture;
        // Blitting into a render target lets the icon be read even when its texture is not
        // CPU-readable.
        RenderTexture temp = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGB32);
        RenderTexture previous = RenderTexture.active;
        Texture2D readable = null;
        try
        {
            Graphics.Blit(source, temp);
            RenderTexture.active = temp;
            readable = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false);
            // ReadPixels reads from the active render target, which is why temp is made active
            // just before it.
            readable.ReadPixels(new Rect(0f, 0f, source.width, source.height), 0, 0);
            // The sprite may cover only a region of its texture, so the output uses the sprite
            // rect's size rather than the texture's.
            int width = Mathf.RoundToInt(icon.rect.width), height = Mathf.RoundToInt(icon.rect.height);
            Color[] pixels = IconRaster.Extract(readable.GetPixels(), source.width, source.height, width, height, icon.vertices, icon.uv, icon.triangles, icon.pivot, icon.pixelsPerUnit);
            // Nulling the reference after destroying it stops the finally block from destroying it
            // a second time.
            Object.Destroy(readable); readable = null;
            for (int i = 0; i < pixels.Length; i++)
            {
                Color p = pixels[i];
                // Pixels whose brightest channel is 0.8 or more keep their colour as highlights. A
                // pixel with grayscale 0.5 and tint (0.22, 0.72, 0.35) becomes (0.11, 0.36, 0.175)
                // with its alpha unchanged.
                if (p.maxColorComponent < .8f)
                    pixels[i] = new Color(p.grayscale * tint.r, p.grayscale * tint.g, p.grayscale * tint.b, p.a);
            }
            Texture2D icon32 = new Texture2D(width, height, TextureFormat.RGBA32, false) { name = "UB_UsainsBelt_Icon", wrapMode = TextureWrapMode.Clamp };
            icon32.SetPixels(pixels); icon32.Apply();
            // The pivot is turned from pixels into a 0..1 fraction: (32, 32) on a 64×64 icon gives
            // (0.5, 0.5). Keeping pixelsPerUnit keeps the displayed size.
            drop.m_itemData.m_shared.m_icons = new[] { Sprite.Create(icon32, new Rect(0, 0, width, height), new Vector2(icon.pivot.x / width, icon.pivot.y / height), icon.pixelsPerUnit) };
        }
        finally { RenderTexture.active = previous; RenderTexture.ReleaseTemporary(temp); if (readable) Object.Destroy(readable); }
    }
}
/// <summary>
/// Rebuilds a sprite's pixel rectangle from its triangle mesh, so that tightly packed atlas sprites
/// come out as a plain image.
/// </summary>
internal static class IconRaster
{
    /// <summary>
    /// The result is row-major from the bottom row. Pixels that no triangle covers keep the default
    /// transparent black.
    /// </summary>
    internal static Color[] Extract(Color[] atlas, int atlasWidth, int atlasHeight, int width, int height, Vector2[] vertices, Vector2[] uv, ushort[] triangles, Vector2 pivot, float pixelsPerUnit)
    {
        Color[] result = new Color[width * height];
        for (int triangle = 0; triangle < triangles.Length; triangle += 3)
        {
            int ia = triangles[triangle], ib = triangles[triangle + 1], ic = triangles[triangle + 2];
            // Sprite vertices are in units relative to the pivot. With 64 pixels per unit and a
            // pivot of (32, 32), vertex (-0.5, 0.5) maps to pixel (0, 64).
            Vector2 a = vertices[ia] * pixelsPerUnit + pivot, b = vertices[ib] * pixelsPerUnit + pivot, c = vertices[ic] * pixelsPerUnit + pivot;
            // The denominator is twice the triangle's signed area; near-zero triangles are skipped
            // so the weights never divide by zero.
            float denominator = (b.y - c.y) * (a.x - c.x) + (c.x - b.x) * (a.y - c.y);
            if (System.Math.Abs(denominator) < .000001f) continue;
            // The triangle's bounding box is clamped to the output so writes stay inside the
            // array.
            int minX = System.Math.Max(0, (int)System.Math.Floor(System.Math.Min(a.x, System.Math.Min(b.x, c.x)))), maxX = System.Math.Min(width - 1, (int)System.Math.Ceiling(System.Math.Max(a.x, System.Math.Max(b.x, c.x))));
            int minY = System.Math.Max(0, (int)System.Math.Floor(System.Math.Min(a.y, System.Math.Min(b.y, c.y)))), maxY = System.Math.Min(height - 1, (int)System.Math.Ceiling(System.Math.Max(a.y, System.Math.Max(b.y, c.y))));
            for (int y = minY; y <= maxY; y++) for (int x = minX; x <= maxX; x++)
            {
                // These are barycentric weights taken at the pixel centre, hence the +0.5 offsets.
                float wa = ((b.y - c.y) * (x + .5f - c.x) + (c.x - b.x) * (y + .5f - c.y)) / denominator;
                float wb = ((c.y - a.y) * (x + .5f - c.x) + (a.x - c.x) * (y + .5f - c.y)) / denominator;
                float wc = 1f - wa - wb;
                // The small tolerance keeps pixels that lie exactly on shared edges; where
                // triangles overlap, the later one wins.
                if (wa < -.00001f || wb < -.00001f || wc < -.00001f) continue;
                Vector2 source = uv[ia] * wa + uv[ib] * wb + uv[ic] * wc;
                // The sample is the nearest texel, clamped to the atlas: u = 0.5 on a 256-wide
                // atlas gives column 128.
                int sx = System.Math.Max(0, System.Math.Min(atlasWidth - 1, (int)System.Math.Floor(source.x * atlasWidth)));
                int sy = System.Math.Max(0, System.Math.Min(atlasHeight - 1, (int)System.Math.Floor(source.y * atlasHeight)));
                result[y * width + x] = atlas[sy * atlasWidth + sx];
            }
        }
        return result;
    }
}
