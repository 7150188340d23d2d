/*
 * Sends every Load straight to ReadAsset, bypassing the base manager's per-name cache, so each
 * call reads the asset again.
 */
using System;
using Microsoft.Xna.Framework.Content;

namespace BrikWars
{
    public class CustomContentManager : ContentManager
    {
        public CustomContentManager(IServiceProvider sp) : base(sp)
        {
        }

        public override T Load<T>(string assetName)
        {
            return ReadAsset<T>(assetName, null);
        }
    }
}
