using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace Melradex
{
    public abstract class ObjDrawUpdate : ObjUpdate
    {
        /// <summary>
        /// Objects are added here but never removed, so they stay referenced and drawn.
        /// </summary>
        static List<ObjDrawUpdate> objToDraw = new List<ObjDrawUpdate>();

        public ObjDrawUpdate() : this(true, true) { }

        public ObjDrawUpdate(bool useAutoUpdate, bool useAutoDraw) : base(useAutoUpdate)
        {
            if (useAutoDraw)
                objToDraw.Add(this);
        }

        public virtual void Draw(GameTime gameTime) { }

        public static void DrawAll(GameTime gameTime)
        {
            // Walked by index, so objects added meanwhile are drawn too; an exception in one Draw
            // is reported and the others are still drawn.
            for (int i = 0; i < objToDraw.Count; i++)
                try
                {
                    objToDraw[i].Draw(gameTime);
                }
                catch (Exception e) { Utils.DebugOut(e); }
        }
    }
}
