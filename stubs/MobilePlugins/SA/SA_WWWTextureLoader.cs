// Stand-in for Stan's Assets SA_Common.SA_WWWTextureLoader: nothing is downloaded; a blank texture is handed to OnLoad on a later frame.
using System;
using UnityEngine;

namespace SA_Common
{
    public class SA_WWWTextureLoader
    {
        // Size of the blank texture given in place of the downloaded image.
        private const int BlankTextureSize = 200;

        public event Action<Texture2D> OnLoad;

        private SA_WWWTextureLoader()
        {
        }

        public static SA_WWWTextureLoader Create()
        {
            return new SA_WWWTextureLoader();
        }

        public void LoadTexture(string url)
        {
            Debug.Log("SA_WWWTextureLoader: load " + url + " (blank texture, nothing downloaded)");
            MobilePluginsRunner.Schedule(() =>
            {
                Action<Texture2D> handler = OnLoad;
                if (handler != null)
                {
                    handler(new Texture2D(BlankTextureSize, BlankTextureSize));
                }
            });
        }
    }
}
