using UnityEngine;
using UnityEngine.UI;
using Dollhouse;

/// <summary>
/// This component will take the render texture from the camera and render it into the ui in the game
/// </summary>
public class GameRendererController : MonoBehaviour {
    /// <summary>
    /// Instance of the api
    /// </summary>
    DollhouseAPI _api;

    /// <summary>
    /// The game renderer object
    /// </summary>
    [SerializeField]
    GameObject gameRenderer;

    /// <summary>
    /// The raw image to set the render texture to
    /// </summary>
    [SerializeField]
    RawImage renderRawImage;

    /// <summary>
    /// The camera setting the render texture
    /// </summary>
    [SerializeField]
    RenderTexture _renderOutputTexture;
    public RenderTexture renderOutputTexture { get { return _renderOutputTexture; } }

    /// <summary>
    /// Registers itself with the API in Awake so other components can reach it during their Start.
    /// The renderer begins hidden until a game state check turns it on.
    /// </summary>
    void Awake()
    {
        _api = Singleton<DollhouseAPI>.Instance;
        _api.gameRenderer = this;

        if(gameRenderer != null)
            gameRenderer.SetActive(false);
    }

    /// <summary>
    /// Only the main menu and the multiplayer menu hide the renderer. Every other state shows it.
    /// </summary>
    public void GameStateCheck() {
        if (gameRenderer != null) {
            if (_api.gameState == GameState.InMainMenu || _api.gameState == GameState.InMPMenu) {
                gameRenderer.SetActive(false);
            }
            else {
                gameRenderer.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Rebuilds the output texture whenever the size changes. The height is scaled by width/height
    /// times 0.4286 (3/7). For example, a 1920x1080 screen gives 1080 * 1.778 * 0.4286 ≈ 823.
    /// </summary>
    public void ResolutionCheck()
    {
        Vector2 size = new Vector2();

        if (gameRenderer != null)
        {
            RectTransform rt = gameRenderer.GetComponent<RectTransform>();
            size = rt.sizeDelta;
            size.y *= ((size.x / size.y) * 0.42857142857142857142857142857143f);
        }
        else
        {
            Resolution res = Screen.currentResolution;
            size.x = res.width;
            size.y = res.height;
            size.y *= (((float)res.width) / ((float)res.height)) * 0.42857142857142857142857142857143f;
        }

        // Rounding happens before the int casts, so the sizes are rounded rather than truncated.
        size.x = Mathf.Round(size.x);
        size.y = Mathf.Round(size.y);

        if(_renderOutputTexture != null)
        {
            // Release frees the GPU memory of the old texture before the field is replaced.
            _renderOutputTexture.Release();
        }

        // Depth is 24 bits. If renderRawImage is null, the new texture is created but nothing uses
        // it.
        _renderOutputTexture = new RenderTexture((int)size.x, (int)size.y, 24);

        if(renderRawImage != null)
        {
            renderRawImage.rectTransform.sizeDelta = size;
            renderRawImage.texture = _renderOutputTexture;
            _renderOutputTexture.useDynamicScale = true;
        }
    }

}//end of GameRendererController class
