/*
 * Three holders of a theme-driven value: a text alignment, a Vector2 alignment and a color. Each
 * keeps either a literal value or a lookup name resolved through ThemeManager. Setting a different
 * non-empty name resolves it at once, and an empty name resets the value to its default. Value
 * setters act only on a real change, notifying the owner node or event listeners. Deserialize
 * reads an Int32, a Boolean flag, and then either a name or a literal value.
 */
using System;
using System.ComponentModel;
using Magma.NUI.Theme;
using SyraLin.Math;
using System.IO;
using IxraNia.Shared.Attributes;

namespace Magma.NUI.Theme
{
	public class ThemeReferenceTextAlignment
	{
        public ThemeReferenceTextAlignment()
		{
            // default values
			m_LookupName = string.Empty;
            // Left is used until a name or a value is assigned.
            m_Value = ETextAlignment.Left; 
		}

		private ETextAlignment m_Value;
		
		private string m_LookupName;
		public string LookupName 
		{ 
			set 
			{ 
				// Setting the same name again does nothing, so a theme change needs an explicit
				// Update to take effect.
				if(m_LookupName != value)
				{
					m_LookupName = value;
					if(!string.IsNullOrEmpty(m_LookupName))
					{
						Update ();
					}
					else Value = ETextAlignment.Left;
				}
			} 
		}

		public ETextAlignment Value 
		{ 
			get { return m_Value; } 
			set 
			{ 
				if(m_Value != value)
				{
					// The owner node's layout is invalidated only when the value really changes.
					m_Value = value;
					
					// invalidate theme if value changed
					if(Owner != null) Owner.InvalidateLayout (false, true);
				}
			} 
		}

		internal void Update()
		{
			if (!string.IsNullOrEmpty (m_LookupName))
			{
                // A name that no theme defines is reported as missing by the manager.
                Value = ThemeManager.Instance.GetTextAlignmentByName(m_LookupName);
			}
		}

		internal void Deserialize(BinaryReader reader)
		{
			// The leading Int32 is consumed before the Boolean flag that tells a name from a
			// literal value.
			int length = reader.ReadInt32 ();

            // True means a lookup name follows, resolved immediately against the themes loaded at
            // that moment; false means a single enum byte follows.
            if (reader.ReadBoolean())
            {
                LookupName = reader.ReadString();
            }
            else Value = (ETextAlignment)reader.ReadByte();
		}

        public virtual ThemeReferenceTextAlignment DeepCopy()
        {
            // MemberwiseClone copies the fields one by one, so the copy starts with the same Owner
            // and the same lookup name.
            return (ThemeReferenceTextAlignment)this.MemberwiseClone();
        }

        internal Node Owner { get; set; }
	}

	public class ThemeReferenceAlignment
	{
		public ThemeReferenceAlignment()
		{
			// default values
			m_LookupName = string.Empty;
            m_Value = new Vector2(0.5f, 0.5f); 
		}

        private Vector2 m_Value;
		
		private string m_LookupName;
		public string LookupName 
		{ 
			set 
			{ 
				// An empty or null name resets the value to the center point (0.5, 0.5).
				if(m_LookupName != value)
				{
					m_LookupName = value;
					if(!string.IsNullOrEmpty(m_LookupName))
					{
						Update ();
					}
                    else Value = new Vector2(0.5f, 0.5f);
				}
			} 
		}

        [StepHint(0.1f), VectorDefaultValue(0.5f)]
		public Vector2 Value 
		{ 
			get { return m_Value; } 
			set 
			{ 
                // Negative components are replaced with 0.5, so (-1, 0.2) is stored as (0.5, 0.2).
                // The change check below compares the adjusted value.
                Vector2 realVal = value;
                if(realVal.X < 0.0f)
                {
                    realVal.X = 0.5f;
                }
                if(realVal.Y < 0.0f)
                {
                    realVal.Y = 0.5f;
                }

				// On a real change, the layout of the owner's parent is invalidated, and only when
				// both the owner and its parent exist.
				if(m_Value != realVal)
				{
					m_Value = realVal;
					
					// invalidate theme if value changed
					if(Owner != null && Owner.Parent != null) Owner.Parent.InvalidateLayout (true, true);
				}
			} 
		}

		internal void Update()
		{
			if (!string.IsNullOrEmpty (m_LookupName))
			{
                Value = ThemeManager.Instance.GetAlignmentByName(m_LookupName);
			}
		}

		internal void Deserialize(BinaryReader reader)
		{
			int length = reader.ReadInt32 ();

            if (reader.ReadBoolean())
            {
                // Otherwise, two Singles follow in the order X, Y.
                LookupName = reader.ReadString();
            }
            else Value = new Vector2(reader.ReadSingle(), reader.ReadSingle());
		}

        public virtual ThemeReferenceAlignment DeepCopy()
        {
            // This is a shallow field copy, in the same way as for the text alignment above.
            return (ThemeReferenceAlignment)this.MemberwiseClone();
        }

        internal Node Owner { get; set; }
	}

	public class ThemeReferenceColor
	{
		public ThemeReferenceColor()
		{
			// default values
			m_LookupName = string.Empty;
            // The default is opaque white, held both as a Color and as its 0-1 vector.
            m_Value = System.Drawing.Color.FromArgb(255, 255, 255, 255);
            m_ValueFloat = new Vector4(1, 1, 1, 1);
		}

		private System.Drawing.Color m_Value;
		private Vector4 m_ValueFloat;

		private string m_LookupName;
		public string LookupName 
		{ 
			get { return m_LookupName; }
            set 
			{ 
				// An empty or null name resets the color to opaque white.
				if(m_LookupName != value)
				{
					m_LookupName = value;
					if(!string.IsNullOrEmpty(m_LookupName))
					{
						Update ();
					}
					else Value = System.Drawing.Color.FromArgb(255, 255, 255, 255);
				}
			} 
		}

		[DefaultValue("#FFFFFFFF")]
		public System.Drawing.Color Value 
		{ 
			get { return m_Value; } 
			set 
			{ 
				if(m_Value != value)
				{
					m_Value = value;
                    // The dirty flag, the float vector and the event all change only when the
                    // color really differs.
                    IsDirty = true;

                    // Kept in step with m_Value; for example, a red value of 255 gives 1.0 and a
                    // red value of 0 gives 0.
                    m_ValueFloat = new Vector4(m_Value.R / 255.0f, m_Value.G / 255.0f, m_Value.B / 255.0f, m_Value.A / 255.0f);

					// inform listeners, if value changed
					if(OnUpdated != null) OnUpdated(this, System.EventArgs.Empty);
				}
			} 
		}

		/// <summary>
		/// Raised after every real change of Value, including one made by Update.
		/// </summary>
		internal event EventHandler OnUpdated;

		/// <summary>
		/// Gets the <see cref="Value"/> as Vector in [0.0 - 1.0].
		/// </summary>
        [Browsable(false), System.Xml.Serialization.XmlIgnore]
		internal Vector4 ValueFloat { get { return m_ValueFloat; } }

		internal void Update()
		{
			if (!string.IsNullOrEmpty (m_LookupName))
			{
                // An unknown name resolves to opaque white and is reported as missing.
                Value = ThemeManager.Instance.GetColorByName(m_LookupName);
			}
		}

		internal void Deserialize(BinaryReader reader)
		{
			int length = reader.ReadInt32 ();

            // Without a name, a packed 32-bit ARGB Int32 follows, with alpha in the highest byte.
            if (reader.ReadBoolean())
            {
                LookupName = reader.ReadString();
            }
			else Value = System.Drawing.Color.FromArgb (reader.ReadInt32 ());
		}

        public virtual ThemeReferenceColor DeepCopy()
        {
            // The clone copies the OnUpdated delegate field, so it starts with the same
            // subscribers as the original.
            return (ThemeReferenceColor)this.MemberwiseClone();
        }

        [Browsable(false), System.Xml.Serialization.XmlIgnore]
        internal bool IsDirty { set; private get; }
    }
}
