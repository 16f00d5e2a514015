namespace Magma.NUI.Proxy
{
	/// <summary>
	/// Proxy of text box node.
	/// </summary>
    public class TextBoxProxy : ButtonProxy
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="TextBoxProxy"/> class.
		/// </summary>
		/// <param name="_proxyFactory">The ProxyFactory the returned instancec will reside.</param>
		/// <param name="nodePath">The HOT location of the proxy node.</param>
		internal TextBoxProxy(ProxyFactory _proxyFactory, string nodePath)
			: base(_proxyFactory, nodePath, NodeType.TextBox)
		{
		}

		/// <summary>
		/// Sets the text.
		/// </summary>
		/// <value>The text.</value>
		public string Text
		{
			set
			{
				// Unlike LabelProxy.Text, a null text is queued as is.
				this.SetProperty("Text", value);
			}
		}

		/// <summary>
		/// Sets the maximum length of the text.
		/// </summary>
		/// <value>The maximum length of the text.</value>
		public int MaxTextLength
		{
			set
			{
				this.SetProperty("MaxTextLength", value);
			}
		}

		/// <summary>
		/// Sets the type of the keyboard.
		/// </summary>
		/// <value>The type of the keyboard.</value>
		public KeyboardType KeyboardType
		{
			set
			{
				this.SetProperty("KeyboardType", value);
			}
		}

		/// <summary>
		/// Sets the type of the action button.
		/// </summary>
		/// <value>The type of the action button.</value>
		public KeyboardActionButtonType ActionButtonType
		{
			set
			{
				this.SetProperty("ActionButtonType", value);
			}
		}

		/// <summary>
		/// Sets the action button text.
		/// </summary>
		/// <value>The action button text.</value>
		public string ActionButtonText
		{
			set
			{
				this.SetProperty("ActionButtonText", value);
			}
		}

		/// <summary>
		/// Starts the edit.
		/// </summary>
		public void StartEdit()
		{
			// Starting and stopping an edit are queued as commands with an empty payload. Only the
			// key carries meaning.
			this.SetProperty("StartEdit", "");
		}

		/// <summary>
		/// Stops the edit.
		/// </summary>
		public void StopEdit()
		{
			this.SetProperty("StopEdit", "");
		}
    }
}
