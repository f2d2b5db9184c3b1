// Stands in for the Swrve analytics SDK for Unity (SwrveComponent and its SwrveSDK): events, user
// attributes and purchases are written to the log instead of being sent. The resources (Swrve's
// remotely tuned values) come from the local file Resources/XML/SwrveResources.xml,
// <SwrveResources><Resource uid="id" attributeName="value" .../></SwrveResources>; a resource or
// attribute not in it answers with the default the caller gives.
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

public class SwrveSDK
{
	public void NamedEvent(string name, Dictionary<string, string> payload)
	{
		Debug.Log("Swrve event " + name + Describe(payload));
	}

	public void UserUpdate(Dictionary<string, string> attributes)
	{
		Debug.Log("Swrve user update" + Describe(attributes));
	}

	public void Purchase(string item, string currency, int cost, int quantity)
	{
		Debug.Log("Swrve purchase " + quantity + " x " + item + " for " + cost + " " + currency);
	}

	private static string Describe(Dictionary<string, string> d)
	{
		if (d == null) return string.Empty;
		List<string> parts = new List<string>();
		foreach (KeyValuePair<string, string> p in d) parts.Add(p.Key + "=" + p.Value);
		return " {" + string.Join(", ", parts.ToArray()) + "}";
	}
}

public class SwrveComponent : MonoBehaviour
{
	private static SwrveComponent instance;
	private static XElement resources;

	// The SDK is there from the first access on, even before any scene has loaded.
	public SwrveSDK SDK = new SwrveSDK();

	public static SwrveComponent Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("SwrveComponent");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<SwrveComponent>();
			}
			return instance;
		}
	}

	public string GetStringResource(string resourceId, string attribute, string defaultValue)
	{
		if (resources == null)
		{
			TextAsset file = Resources.Load("XML/SwrveResources") as TextAsset;
			resources = file != null ? XElement.Parse(file.text) : new XElement("SwrveResources");
		}
		foreach (XElement r in resources.Elements("Resource"))
		{
			if ((string)r.Attribute("uid") == resourceId && r.Attribute(attribute) != null)
				return (string)r.Attribute(attribute);
		}
		return defaultValue;
	}

	public int GetIntResource(string resourceId, string attribute, int defaultValue)
	{
		int value;
		return int.TryParse(GetStringResource(resourceId, attribute, null), out value) ? value : defaultValue;
	}
}
