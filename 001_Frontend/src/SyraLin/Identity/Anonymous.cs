using System;
using SyraLin.Config;

namespace SyraLin.Identity
{
	/// <summary>
	/// Anonymous identity token is a guid stored in the application's config partition.
	/// 
	/// Make sure the config partition values under "identity" are not reset between application launches.
	/// </summary>
	public class Anonymous : IIdentityProvider
	{
		string m_Token;
		bool m_Connecting = false;
		/// <summary>
		/// Reads the token saved by an earlier Login, so the same identity survives restarts.
		/// </summary>
		internal Anonymous() 
		{
			m_Token = ConfigManager.GetValue<string>("identity", "Anonymous", null); 
		}

		#region IIdentityProvider implementation
		public IdentityType Type { get { return IdentityType.Anonymous; } }
		public Status Status
		{
			get
			{
				if(m_Connecting) return Status.Connecting;
				else if(!string.IsNullOrEmpty(m_Token)) return Status.LoggedIn;
				else return Status.LoggedOut;
			}
		}
		/// <summary>
		/// Creates and stores a token only when none is loaded. m_Connecting is true only during
		/// this synchronous call.
		/// </summary>
		public bool Login()
		{
			if(!string.IsNullOrEmpty(m_Token))
				return true;
			m_Connecting = true;
			m_Token = Guid.NewGuid ().ToString ();
			ConfigManager.SetValue ("permanent", "identity", "Anonymous", m_Token); 
			m_Connecting = false;
			return true;
		}
		/// <summary>
		/// Clears only the in-memory token. The stored one stays, so a new instance logs back in
		/// with it; DeleteToken does the reverse.
		/// </summary>
		public bool Logout()
		{
			m_Token = null;
			return true;
		}
		public void ShowLoginUI()
		{
			throw new NotSupportedException();
		}
		public void DeleteToken()
		{
			ConfigManager.SetValue ("permanent", "identity", "Anonymous", null);
		}
		public string Token { get { return m_Token; } }
		public string ID { get { return m_Token; } }
		/// <summary>
		/// Not supported by anonymous
		/// </summary>
		/// <value>null</value>
		public string PlayerDisplayName { get { return null; } }
		#endregion


	}
}
