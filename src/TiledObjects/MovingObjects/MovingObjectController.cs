/*
 * An empty base controller whose constructor, Update and Dispose do nothing until a subclass
 * overrides them.
 */
using System;

namespace TiledObjects.MovingObjects
{
    public class MovingObjectController : IDisposable
    {
        public MovingObjectController(MovingObject movingObject)
        {
        }

        public virtual void Update()
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
