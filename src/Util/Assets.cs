using System.IO;
using UnityEngine;

namespace MemeMadness.Util
{
    public static class Assets
    {
        /// <summary>A new object showing the named PNG that ships inside the plug-in; null for no name.</summary>
        public static GameObject CardArt(string file)
        {
            if (file == null) return null;
            var texture = new Texture2D(2, 2);
            using (var png = typeof(Assets).Assembly.GetManifestResourceStream(file))
            using (var bytes = new MemoryStream())
            {
                png.CopyTo(bytes);
                texture.LoadImage(bytes.ToArray());
            }
            var art = new GameObject(file);
            art.AddComponent<SpriteRenderer>().sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            return art;
        }
    }
}
