using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;

using CommonTools;

namespace PhotoTransfer
{
	/// <summary>
    ///the ControllerSocialNetwork class define the common part between all social network.
    ///This class is used to connect to a social network and retrieve information
	/// </summary>
	public abstract class ControllerSocialNetwork : ISocialNetworkController
	{
        private const string c_moduleName = "ControllerSocialNetwork";
        public const string c_applicationPrefFilename = "Ixnemex_TransferPhoto_Pref";

        private int m_dbgCount = 0;

        public enum EState
		{
			Disconnected,
			Connected
		}

		public abstract bool IsConnected();
		public abstract void Authentify();
		public abstract void Revoke();
		public abstract string RequestUserName();
		public abstract void RequestAlbums();
		public abstract void RequestImagesUrl();
		public abstract void CleanSession();
		
		/// <summary>
		/// Only subclasses change the state. Until one does, it reads Disconnected, the enum's zero
		/// value.
		/// </summary>
		public EState State {
			get;
			protected set;
		}

		/// <summary>
		/// Only derived social network controllers can create an instance.
		/// </summary>
		protected ControllerSocialNetwork()
		{
		}
	}
}
