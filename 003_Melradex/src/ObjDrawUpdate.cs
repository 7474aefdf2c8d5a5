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
            try
            {
                // An exception in any Draw, including from the list changing mid-loop, ends this
                // pass for the remaining objects without being reported.
                foreach (ObjDrawUpdate o in objToDraw)
                    o.Draw(gameTime);
            }
            catch (Exception) { }
        }
    }
}
