/*
 * Holds the settings for one HTTP call and builds a BestHTTP request from them; only a POST with a
 * non-null body gets a JSON content type and a UTF-8 encoded body.
 */
using System;
using System.Text;
using UnityEngine;
using BestHTTP;

public class GameRequest{
	
	public string url;
	public HTTPMethods method;
	public NetworkManager.RequestCallback callback;
	public NetworkManager.RequestCallbackError callbackError;
	public string bodyData;
	public DateTime repeatTime;
	public TimeSpan repeatDt = TimeSpan.FromMilliseconds( 500 );
	public bool isLPRequest;
	
	public HTTPRequest CreateRequest()
	{
		// new Uri throws if url is null or not a valid absolute URI.
		global::System.Uri uri = new Uri( url );
		HTTPRequest r = new HTTPRequest( uri, method );
		if( method == HTTPMethods.Post && bodyData != null)
		{
			r.SetHeader( "Content-Type", "application/json; charset=UTF-8" );
			r.RawData = Encoding.UTF8.GetBytes( bodyData );
		}
		return r;
	}
}
