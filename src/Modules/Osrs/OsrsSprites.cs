/*
 * Loads a named PNG from the sprites folder beside the plugin's assembly into a Unity sprite. It
 * logs and returns null when the file is missing, the PNG won't decode, or reading throws.
 */
using System.IO;
using UnityEngine;

namespace OldSchoolRain.Modules.Osrs;

// sprites 2D do OSRS (icones de painel) lidos de PNGs com alpha em
// OsrsData/sprites; marcados para nao serem descarregados como recurso sem uso
public static class OsrsSprites
{
    public static Sprite Load(string name)
    {
        string path = Path.Combine(Path.GetDirectoryName(OldSchoolRainPlugin.instance.Info.Location),
            "OsrsData", "sprites", name + ".png");
        if (!File.Exists(path))
        {
            Log.Warning("sprite do OSRS nao encontrado (" + path + "). Rode tools/osrs-export/export-sprites.mjs e export-icons.mjs");
            return null;
        }
        try
        {
            // The 2x2 size is only a starting size, since LoadImage resizes the texture to the
            // PNG; passing true marks the texture non-readable after upload.
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            if (!texture.LoadImage(File.ReadAllBytes(path), true))
            {
                Log.Error("PNG invalido: " + path);
                // Destroys the unused texture so a failed decode leaves no orphan texture behind.
                Object.Destroy(texture);
                return null;
            }
            texture.name = "texOsrs_" + name;
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Bilinear;
            texture.hideFlags = HideFlags.DontUnloadUnusedAsset;
            // The rect covers the whole texture and the pivot sits at its center.
            var sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            sprite.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return sprite;
        }
        catch (System.Exception e)
        {
            Log.Error("erro lendo " + path + ": " + e);
            return null;
        }
    }
}
