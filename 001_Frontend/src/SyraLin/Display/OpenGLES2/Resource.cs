/*
 * Base class for GL-backed resources. Type identifies the kind of resource, and the virtual
 * members give defaults that subclasses override: both UpdateResource overloads do nothing, the
 * object ids are 0, the secondary layer id is -1 and the size is 0 by 0. Buffer, for example,
 * overrides only Type and the UpdateResource overload without an area.
 */
using System;
using OpenTK.Graphics.ES20;

namespace SyraLin.Display.OpenGLES2
{
    internal abstract class Resource
    {
        public enum ResourceType
        {
            DefaultRenderBuffer,
            Texture,
            RenderBuffer,
            Buffer,
        }

        public abstract ResourceType Type { get; }

        public virtual void UpdateResource(Device device, int subResource, int size, IntPtr data)
        {
        }

        public virtual void UpdateResource(Device device, int subResource, Box area, int size, IntPtr data)
        {
        }

        public virtual int GetPrimaryObjectId()
        {
            return 0;
        }

        public virtual int GetSecondaryObjectId()
        {
            return 0;
        }

        public virtual int GetSecondaryLayerObjectId()
        {
            return -1;
        }

        public virtual int Width
        {
            get { return 0; }
        } 

        public virtual int Height
        {
            get { return 0; }
        }
    }
}
