/*
 * Describes one prop whose fields are read from XML attributes, and spawns it: Create requests the
 * prefab under Background/, and the load callback instantiates it at the stored position and scale
 * before notifying the level.
 */
using System.Xml.Serialization;
using UnityEngine;

public class Prop {

	[XmlAttribute("prefab")]
	public string prefab;

	[XmlAttribute("posX")]
	public float posX;
	[XmlAttribute("posY")]
	public float posY;
	[XmlAttribute("posZ")]
	public float posZ;
	[XmlAttribute("scaleX")]
	public float scaleX;
	[XmlAttribute("scaleY")]
	public float scaleY;

	[XmlIgnore] private AssetManager.AssetDownloadedCallback levelCallback;

	public void AssetLoadedCb(Object o, string identifier) {
        GameObject propObject = Object.Instantiate(o as GameObject) as GameObject;

		propObject.transform.position = new Vector3(posX, posY, posZ);
		// Z scale is fixed at 1; only X and Y come from the XML.
		propObject.transform.localScale = new Vector3(scaleX, scaleY, 1);
		levelCallback(null, "prop");
	}
		
	public void Create(AssetManager.AssetDownloadedCallback cb) {
		// Must be stored before the load starts, since AssetLoadedCb calls it without a null
		// check.
		this.levelCallback = cb;
		AssetManager.Instance.LoadAsset("Background/"+prefab, new AssetManager.AssetDownloadedCallback(AssetLoadedCb), "prop");
	}
}
