using System.Collections;
using UnityEngine;

public class WWWTextureLoader : MonoBehaviour {

	public event System.Action<Texture2D> OnLoad;

	string _url;

	/// <summary>
	/// Each call makes a new GameObject to host the loader.
	/// </summary>
	public static WWWTextureLoader Create()
	{
		GameObject go = new GameObject("WWWTextureLoader");
		return go.AddComponent<WWWTextureLoader>();
	}

	public void LoadTexture(string url)
	{
		_url = url;
		StartCoroutine(LoadCoroutin());
	}

	IEnumerator LoadCoroutin()
	{
		WWW www = new WWW(_url);
		yield return www;

		// A null error means the download succeeded. On failure, subscribers receive null instead
		// of a texture.
		if(www.error == null) {
			OnLoad(www.texture);
		} else {
			OnLoad(null);
		}
	}
}
