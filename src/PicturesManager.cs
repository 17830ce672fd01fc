/*
 * Turns social user IDs into photo URLs through one lazily created instance. A URL already in the
 * cache is announced at once through OnGotSocialPhoto. Otherwise one profile request is sent per
 * ID, and its reply fills the cache and raises the same event.
 */
using System.Collections.Generic;
using UnityEngine;

public class PicturesManager
{
	public delegate void GotSocialPhoto( string url, string userSocId );
	public static event GotSocialPhoto OnGotSocialPhoto;

	private static PicturesManager instance;

	private HashSet<string> activeSocialRequests = new HashSet<string>();
	private Dictionary<string, string> photoUrlsCache = new Dictionary<string, string>();

	private PicturesManager()
	{
		SocialInterface.OnGotSocialProfile += OnGotSocialProfile;
	} //constructor

	public static PicturesManager Instance
	{
		get
		{
			if( instance == null ) instance = new PicturesManager();

			return instance;
		}
	} //Instance

	public void Reset()
	{
		StopDownloads();
		photoUrlsCache.Clear();
	} //Reset

	public void StopDownloads()
    {
		// Replies for cleared IDs then fail the Remove check and are only logged, not cached.
		activeSocialRequests.Clear();
	}//StopDownloads

	public void GetUserSocialPhoto( string userSocId )
    {
		if( string.IsNullOrEmpty( userSocId ) ) return;

		string result;
		if( photoUrlsCache.TryGetValue( userSocId, out result ) )
        {
			if( OnGotSocialPhoto != null ) OnGotSocialPhoto( result, userSocId );
        }
		else if( activeSocialRequests.Add( userSocId ) )
        {
			// Add returns false while an ID is still pending, so repeated calls send no second
			// request.
			SocialInterface.Instance.GetUserProfile( userSocId );
		}
	} //GetUserSocialPhoto

	private void OnGotSocialProfile( SocialProfile profile )
    {
		// A profile with no photo still ends its request but is not cached, so a later call asks
		// again.
		if ( activeSocialRequests.Remove( profile.id ) && !string.IsNullOrEmpty( profile.photo ) )
		{
			// Cache
			if( !photoUrlsCache.ContainsKey( profile.id ) )
				photoUrlsCache.Add( profile.id, profile.photo );

			if( OnGotSocialPhoto != null ) OnGotSocialPhoto( profile.photo, profile.id );
		}
		else
		{
			Debug.Log( "waaarrning" );
		}
	} //OnGotSocialProfile
} //PicturesManager
