using SyraLin.Display;
using OpenTK.Graphics.ES20;

namespace SyraLin.Display.OpenGLES2.PipelineConfig
{
	/// <summary>
	/// The instance class represents all the variating configuration set parameters.
	/// When a pipeline is set into a devicecontext, all dirty parameter marked instances of this class
	/// are pulled to the device for configuration.
	/// This pulling mechanism is implemented by the Factory class.
	/// </summary>
	public class Instance : IPipelineConfiguration
	{
        /// <summary>
        /// Owning factory; Update and the slot lookups all go through it.
        /// </summary>
        protected Factory           m_Factory;

        // indicates this instance is ready to configure the pipeline state
        protected bool              m_Dirty = true;

        // constructor
        public Instance(Factory factory)
		{
			m_Factory = factory;
		}
        
        internal Factory Factory
        {
            get { return m_Factory; }
        }

        /// <summary>
        /// stores a texture in this instance. the slot contract is defined in the factory that created this instance.
        /// </summary>
        /// <param name="slot">slot </param>
        /// <param name="texture">texture</param>
        public virtual void SetTexture(int slot, ITexture texture)
        {
        }

		/// <summary>
        /// returns the texture slot that is ascociated with the given name or -1 if there is no such texture slot
        /// </summary>
        /// <param name="name">texture name</param>
        public virtual int GetTextureSlot(string name)
        {
        	return m_Factory.GetTextureSlot(name);
        }
        
        /// <summary>
        /// returns the parameter slot that is ascociated with the given name or -1 if there is no such parameter slot
        /// </summary>
        public virtual int GetParameterSlot(string name)
        {
        	return m_Factory.GetParameterSlot(name);
        }
        
        /// <summary>
        /// stores a parameter in this instance. the slot contract is defined in the factory that created this instance.
        /// </summary>
        /// <param name="slot">slot</param>
        /// <param name="value">parameter</param>
        public virtual void SetParameter(int slot, object value)
        {
        }

        /// <summary>
        /// Updates this instance from the factory. 
        /// (Factory is responsible for compiling the state tree selected by the instance)
        /// </summary>
        /// <returns>true if validation succeeded - pipeline is usable</returns>
        public virtual bool Update()
        {
        	// Base instance is never usable; subclasses return their factory's result.
        	return false;
        }

        /// <summary>
        /// returns true if the instance is dirty (and settings have not been made visible to the pipeline)
        /// </summary>
        public bool IsDirty
        {
        	get { return m_Dirty; }
        }
        
        protected bool HasSeperatedAlpha(ITexture texture)
        {
			if(texture == null)
            	return false;

			// A secondary layer id other than -1 means a second layer exists, taken here as
			// separated alpha. The cast requires every texture to derive from Resource.
			return ((Resource)texture).GetSecondaryLayerObjectId() != -1;
        }
    }
}
