namespace PhotoTransfer
{
	/// <summary>
	/// What every social network controller offers (implemented by ControllerSocialNetwork).
	/// </summary>
	public interface ISocialNetworkController
	{
		bool IsConnected();
		void Authentify();
		void Revoke();
		/// <summary>
		/// Only RequestUserName returns data; the other requests are void.
		/// </summary>
		string RequestUserName();
		void RequestAlbums();
		void RequestImagesUrl();
		void CleanSession();
	}
}
