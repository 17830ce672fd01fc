using I2.Loc;
using TMPro;
using UnityEngine;

/// <summary>
/// Offers to share a social_sharing post (e.g. "new_card12" after a chest brings a new card); the
/// share itself is the native share sheet.
/// </summary>
public class SharingPanel : BasePanel
{
    private const string NativeClass = "com.zenvavik.nativeplugins.Sharing";

    public TMP_Text messageLabel;
    public GameObject photoObject;

    private SocialSharing.WallPost post;
    private bool withPhoto;

    /// <summary>withPhoto: the post's picture goes with the text. A post missing from the table shows nothing.</summary>
    public void Show(SocialSharing.WallPost data, bool withPhoto)
    {
        if (data == null)
        {
            return;
        }
        post = data;
        this.withPhoto = withPhoto && !string.IsNullOrEmpty(data.photo);
        messageLabel.text = ScriptLocalization.Get(data.message);
        photoObject.SetActive(this.withPhoto);
        Show();
    }

    public void OnButtonShare()
    {
        using (AndroidJavaClass helper = new AndroidJavaClass(NativeClass))
        {
            helper.CallStatic("Share", Application.productName, ScriptLocalization.Get(post.message), withPhoto ? post.photo : string.Empty);
        }
        Hide();
    }
}
