/*
 * Shows scrolling credits: enabling loads a static panel and a scrolling panel, disabling unloads
 * both, and each frame advances the scrolling panel's vertical scroll position by the configured
 * speed. SceneLoaded fills that panel with one label per credits line, stacked by line spacing.
 */
using UnityEngine;

public class CreditsSceneLoader : MonoBehaviour {
  private UIScrollViewScene scene = null;

	private void Start () {
    SceneManager.Instance.SceneLoaded(LoadCompletionCallback);
	}

  public void LoadCompletionCallback() {
    SoundManager.Instance.PlayMusic("BJ_OWTheme_lp", true);
  }
	
	private void Update () {
    if (scene != null) {
      scene.scrollPosition.y += CreditsManager.Instance.scrollSpeed;
    }
	}

  private void OnEnable() {
    UIManager.Instance.LoadScene("CreditsStatic");
    // The as cast gives null for any other scene type, which stops Update from scrolling.
    scene = UIManager.Instance.LoadScene("ScrollingCreditsPanel") as UIScrollViewScene;
  }
  private void OnDisable() {
    UIManager.Instance.UnloadScene("CreditsStatic");
    UIManager.Instance.UnloadScene("ScrollingCreditsPanel");
  }

  public void SceneLoaded () {
    int i = 0;
    float lineDist = CreditsManager.Instance.lineSpacing;
    foreach (CreditsLine line in CreditsManager.Instance.lines) {
      FontManager.FONT_SIZES size = FontManager.FONT_SIZES.Normal;
      FontManager.FONT_NAMES type = FontManager.FONT_NAMES.Tahoma;
      // Unlisted values keep Normal Tahoma; Large changes only the size.
      switch (line.fontSize) {
        case "Header":
          size = FontManager.FONT_SIZES.Header;
          type = FontManager.FONT_NAMES.Effloresce;
          break;
        case "Large":
          size = FontManager.FONT_SIZES.Large;
          break;
      }
      // Labels are named line0, line1 and so on; with spacing 30, line2 sits at y 60.
      UIManager.Instance.CreateTemporaryLabel("ScrollingCreditsPanel", "line"+i, 0, i*lineDist, 1f, 0.1f, 0, 0, string.Empty, line.localize ?
        StringLibrary.Instance.GetLocalizedString(line.value) : line.value, TextAnchor.UpperCenter, type, size);
      i++;
    }
  }
}
