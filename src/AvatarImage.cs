using System;
using System.IO;
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A player's picture: the character's default avatar, or a photo downloaded once and kept in
/// GameConfig.PhotoCachePath.
/// </summary>
public class AvatarImage : MonoBehaviour
{
    /// <summary>
    /// The female character's id in the characters table; every other id shows the male avatar.
    /// </summary>
    public const int FemaleCharacterId = 1;

    public Image photo;

    string requestedUrl;
    string requestedSocId;

    public void SetDefaultAvatar(int characterId)
    {
        var avatars = SpritesConfig.Instance.characterAvatars;
        photo.overrideSprite = characterId == FemaleCharacterId ? avatars.female : avatars.male;
    }

    /// <summary>
    /// Shows the photo at url, from the cache or downloaded into it; an empty url or a failed
    /// download leaves the current picture. Only the latest call's photo is shown.
    /// </summary>
    public void LoadPhoto(string url)
    {
        requestedUrl = url;
        if (string.IsNullOrEmpty(url))
            return;

        string file = Path.Combine(GameConfig.PhotoCachePath, GameHelper.md5_hash(url));
        if (File.Exists(file))
        {
            ShowPhoto(File.ReadAllBytes(file));
            return;
        }

        new HTTPRequest(new Uri(url), (request, response) =>
        {
            if (request.State != HTTPRequestStates.Finished || response.StatusCode != 200)
                return;
            File.WriteAllBytes(file, response.Data);
            if (this != null && requestedUrl == url)
                ShowPhoto(response.Data);
        }).Send();
    }

    /// <summary>
    /// Asks the social network for the user's photo and shows it when it comes.
    /// </summary>
    public void LoadUserSocialPhoto(string socialId)
    {
        requestedSocId = socialId;
        PicturesManager.OnGotSocialPhoto -= OnGotSocialPhoto;
        PicturesManager.OnGotSocialPhoto += OnGotSocialPhoto;
        PicturesManager.Instance.GetUserSocialPhoto(socialId);
    }

    void OnGotSocialPhoto(string url, string socialId)
    {
        if (socialId != requestedSocId)
            return;
        PicturesManager.OnGotSocialPhoto -= OnGotSocialPhoto;
        LoadPhoto(url);
    }

    void OnDestroy()
    {
        PicturesManager.OnGotSocialPhoto -= OnGotSocialPhoto;
    }

    void ShowPhoto(byte[] bytes)
    {
        Texture2D texture = new Texture2D(2, 2);
        if (texture.LoadImage(bytes))
            photo.overrideSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }
}
