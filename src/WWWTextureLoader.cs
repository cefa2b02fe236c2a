using System.Collections;
using UnityEngine;

public class WWWTextureLoader : MonoBehaviour {

	public event System.Action<Texture2D> OnLoad;

	string _url;
	bool _hostedByCreate;

	/// <summary>
	/// Each call makes a new GameObject to host the loader; it is destroyed once the load is handed on.
	/// </summary>
	public static WWWTextureLoader Create()
	{
		GameObject go = new GameObject("WWWTextureLoader");
		WWWTextureLoader loader = go.AddComponent<WWWTextureLoader>();
		loader._hostedByCreate = true;
		return loader;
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
		www.Dispose();
		if(_hostedByCreate) {
			Destroy(gameObject);
		}
	}
}
