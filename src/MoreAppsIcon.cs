/*
 * Fetches a promoted app's icon and store link from the server, then slides this icon's panel into
 * view; opening the link waits for the equation popup. Start saves the panel's position and pushes
 * it 600 units right, LoadJSON passes the image URL to LoadImage, and LoadImage sets the sprite
 * and tweens the panel back. If either request fails, the panel stays out of view.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class MoreAppsIcon : MonoBehaviour
{
    public GameObject parentPanel;
    public MenuEquation menuEquation;
    private Vector3 parentPos;
    private string appStoreUrl;

    void Start()
    {
        // The position is saved before the shift so LoadImage can tween the panel back to where it
        // was placed.
        parentPos = parentPanel.transform.position;
        //move the game out of view
        parentPanel.transform.Translate(new Vector2(600, 0));
        StartCoroutine(LoadJSON());
    }

    private void StartLoadJSON()
    {
        Invoke("StartLoadJSON", 2f);
    }
    
    private IEnumerator LoadJSON()
    {
        string urlSpotlight = AppSettings.serverHost + "/embed/spot/en/ipad-hd/" + AppSettings.appName;
        // Other platforms keep the ipad-hd path; only Android swaps it.
        if (Application.platform == RuntimePlatform.Android)
        {
            urlSpotlight = AppSettings.serverHost + "/embed/spot/en/android/" + AppSettings.appName;
        }
        
        WWW spot = new WWW(urlSpotlight);
        yield return spot;
        if (spot.error == null)
        {
            string json = spot.text;
            JSONObject o = new JSONObject(json)["game"];
            string visualIconUrl = o["image"].str;
            appStoreUrl = o["url"].str;
            //load the image
            StartCoroutine(LoadImage(visualIconUrl));
            
        }
    }
    
    private IEnumerator LoadImage(string url)
    {
        WWW image = new WWW(url);
        yield return image;
        if (image.error == null)
        {            
            // Each read of image.texture makes a new texture, so it is read once.
            Texture2D texture = image.texture;
            GetComponent<Image>().sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
            iTween.MoveTo(parentPanel, parentPos, 1f);
        }
    }

    public void OpenAppStoreUrl()
    {
        // The URL opens only after the equation is passed.
        MenuEquation.StatusUpdateSuccess equationCompleteDelegate = new MenuEquation.StatusUpdateSuccess(OnEquationPopupSuccess);
        menuEquation.Show(equationCompleteDelegate);
    }

    public void OnEquationPopupSuccess ()
    {
        Application.OpenURL(appStoreUrl);
    }
}
